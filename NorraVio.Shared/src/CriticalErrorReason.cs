namespace NorraVio.Shared
{
    /// <summary>
    /// Definitions for device status
    /// </summary>
    public enum CriticalErrorReason
    {
        //Configuration Related (0x01)

        /// <summary>
        /// The br celi input
        /// </summary>
        BR_CEEVT_PARAM = 0x02,

        /// <summary>
        /// The br ceio role
        /// </summary>
        BR_CEEVT_ROLE = 0x04,

        /// <summary>
        /// The br beo state
        /// </summary>
        BR_CEEVT_STATE = 0x06,

        /// <summary>
        /// The br cewr password
        /// </summary>
        BR_CEEVT_PASSWORD = 0x08,

        /// <summary>
        /// The br ceajl connection handle
        /// </summary>
        BR_CEEVT_CONN_HNDL = 0x0A,

        /// <summary>
        /// The br ceajl configuration locked
        /// </summary>
        BR_CEEVT_CFG_LOCKED = 0x0C,

        /// <summary>
        /// The br cel list error
        /// </summary>
        BR_CEEVT_LIST_ERR = 0x0E,

        /// <summary>
        /// The br cehwe radio hw error
        /// </summary>
        BR_CEEVT_RADIO_HW_ERR = 0x10,

        /// <summary>
        /// The br cenao no address
        /// </summary>
        BR_CEEVT_NO_ADDRESS = 0x12,

        /// <summary>
        /// The br ceSWE software error.
        /// These may TEMPORARILY enable the module.
        /// </summary>
        //Software Related (0x10)

        //Bluetooth or BLE AM error condition
        BR_CEEVT_BT_ERR = 0x14,

        //Memory Allocation Error
        BR_CEEVT_MEM_ALLOC = 0x16,

        //Module has detected a fatal GATT Error, must be reset to recover
        BR_CEEVT_GATT = 0x18,

        /// <summary>
        /// The br cetwo timeout
        /// </summary>
        //Hardware testing timeout
        BR_CEEVT_TIMEOUT = 0x2000,

        /// <summary>
        /// The br censo not supported
        /// </summary>
        BR_CEEVT_NOT_SUPPORTED = 0x4000,

        /// <summary>
        /// The br cehe hardware
        /// </summary>
        BR_CEEVT_HW = 0x6000,

        //OTA exchange related errors
        BR_CEEVT_RX = 0x0800,
        /// <summary>
        /// MAX equals RX at 0x0800, below TIMEOUT, NOT_SUPPORTED and HW, so it is not an upper
        /// bound for every member.
        /// </summary>
        BR_CEEVT_MAX = 0x0800
    }
}
