using System;
using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// These are sequential values, not bits, despite [Flags]. GET_RECORDS (0x03) equals VERSION
    /// plus ENTRY_COUNT.
    /// </summary>
    [Flags]
    public enum LLVSEvtLogCommandEnum
    {
        VS_EL_CMD_NONE = 0x00,          //No command, just let me know the status
        VS_EL_CMD_VERSION = 0x01,       //Retrieve the version number
        VS_EL_CMD_ENTRY_COUNT = 0x02,   //Retrieve the number of log entries
        VS_EL_CMD_GET_RECORDS = 0x03,   //Retrieve the specified log entry
        VS_EL_CMD_ERASE = 0x04,
    }

    public enum LLVSEvtLogRecordConstantsEnum
    {
        /// <summary>
        /// Twelve bytes hold one header or count payload.
        /// </summary>
        VS_EL_DATA_MAX_SZ = 12,
    }

    /// <summary>
    /// Six bytes when packed. myIndex picks the record for GET_RECORDS.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSEvtLogReq
    {
        public UInt16 myCommand;
        public UInt32 myIndex;
    };

    /// <summary>
    /// LL_OP_VS_EVT_LOG_RSP
    /// </summary>
    public enum VSEvtLogStatusEnum
    {
        /// <summary>
        /// 0x04 is skipped. Status values are compared for equality.
        /// </summary>
        VS_EL_STS_NONE = 0x00,  //No Command
        VS_EL_STS_VERSION = 0x01,   //Version command completed.  Payload has version.
        VS_EL_STS_COUNT = 0x02, //Event log entry count command completed.  Payload has count.
        VS_EL_STS_RECORD = 0x03,    //Event log entry record was retrieved.  Payload has record
        VS_EL_STS_STOPPED = 0x05,   //The type of log requested has become the main log
        VS_EL_STS_ERROR = 0x06, //Event log entry had a processing failure. Payload invalid
        VS_EL_STS_ERASED = 0x07,    //Event log entry erased.  Task complete.
        VS_EL_STS_BUSY = 0x08,  //The log has a previously selected operation in progress.
    };

    /// <summary>
    /// File error descriptions
    /// </summary>
    public enum VSEvtLogErrorEnum
    {
        /// <summary>
        /// The vse eloe close
        /// </summary>
        VS_EL_ERR_NONE = 0,

        /// <summary>
        /// The vse eloes eek
        /// </summary>
        VS_EL_ERR_OPEN = 0x01,

        /// <summary>
        /// The vse eloe close
        /// </summary>
        VS_EL_ERR_CLOSE = 0x04,

        /// <summary>
        /// The vse eloev version
        /// </summary>
        VS_EL_ERR_VERSION = 0x05,

        /// <summary>
        /// The vse eloe erase
        /// </summary>
        VS_EL_ERR_ERASE = 0x06,
    }

    #region WELDERIO_EVENT_LOG
    /// <summary>
    /// The header version selects which entry layout and type table applies. Only V1 is defined.
    /// </summary>
    public enum VSEventLogVersion
    {
        ELV_UNKNOWN = 0x00,
        ELV_1 = 0x01
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSEventLogHeader
    {
        /// <summary>
        /// Compare against VSEventLogVersion before decoding entries.
        /// </summary>
        public UInt16 myVersion;
    };

    /// <summary>
    /// Code 0x00 is not used. Numbering must stay fixed because the codes are stored in the log.
    /// </summary>
    public enum VSEventLogEntryType_V1
    {
        ELE_PUMP_ON = 0x01,
        ELE_PUMP_OFF = 0x02,
        ELE_ENTER_AUTO = 0x03,
        ELE_ENTER_STANDBY = 0x04,
        ELE_ENTER_OFF = 0x05,
        ELE_BOOTUP = 0x06,
        ELE_LEAK_DETECTED = 0x07,
        ELE_SHUTDOWN_TIMER = 0x08,
        ELE_SHUTDOWN_USER = 0x09,   //NOT USED
        ELE_SHUTDOWN_BATTERY = 0x0a,
        ELE_TEMPERATURE = 0x0b,  //TEMPERATURE HAS EXCCEEDED A THRESHOLD
        ELE_SHUTDOWN = 0x0C,
        ELE_PUMP_STALLED = 0x0D,
        ELE_CHARGE_START = 0x0E,
        ELE_CHARGE_FULL = 0x0F,
        ELE_CHARGE_STOP = 0x10,
        ELE_CHARGE_RESETS = 0x11,   //WAS A TOTAL FOR THE LIFE OF THE SYSTEM
        ELE_PUMP_ON_CNT = 0x12,
        ELE_PUMP_ON_TOTAL = 0x13,  //WAS A TOTAL FOR THE LIFE OF THE SYSTEM
        ELE_CHARGE_LAST_FULL = 0x14,
        ELE_ENTER_ADAPTIVE = 0x15,

        //FW-35 change
        ELE_ADVERSE_TOTAL_STEPS = 0x16,
        ELE_ADVERSE_MOTION_STEPS = 0x17,
        //FW-35 change end

        //FW-61
        ELE_ADPT_ACTIVE = 0x18,
        ELE_ADPT_REST = 0x19,

        /// <summary>
        /// For this event, myData holds a VSEventLogFaultReason.
        /// </summary>
        ELE_FAULT = 0x1A,
    };

    /// <summary>
    /// Eight bytes per entry when packed. The time resets at every boot, so ordering across
    /// ELE_BOOTUP entries needs the boot markers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSEventLogEntry_V1
    {
        public UInt32 myTime;   //Time in seconds since last boot up.  Starts at 0 on boot up and only increments
        public UInt16 myData;   //data associated with this event
        public UInt16 myEvent;  //Type of event
    };

    /// <summary>
    /// Values are even and compared for equality. ELE_OP_READING is zero, so a default reads as
    /// reading.
    /// </summary>
    public enum VSEventLogOperationResult
    {
        ELE_OP_READING = 0,                 //Read is in progress or ocurred
        ELE_OP_WRITING = 0x02,              //Write is in progress or ocurred
        ELE_OP_RETRIEVED = 0x04,              //Read is in progress or ocurred
        ELE_OP_BUSY = 0x06,                 //Either read or write in progress prevents the selected operation
        ELE_OP_ERROR = 0x08,                //Something wrong
        ELE_OP_EMPTY = 0x0A,               //Empty log or all log reads are complete
        ELE_OP_ERASING = 0x0C,               //All log reads are complete

        /// <summary>
        /// MAX aliases ERASING at 0x0C.
        /// </summary>
        ELE_OP_MAX =
            ELE_OP_ERASING
    };

    /// <summary>
    /// Error codes for a fault log entry
    /// </summary>
    public enum VSEventLogFaultReason
    {
        /// <summary>
        /// The reset code.
        /// </summary>
        ELE_FAULT_RESET = 0,

        /// <summary>
        /// The oscillator failure code
        /// </summary>
        ELE_FAULT_OSCILLATOR,

        /// <summary>
        /// Flash access violation .
        /// </summary>
        ELE_FAULT_FLASH_ACCESS_VIOLATION,

        /// <summary>
        /// The flash key error code 
        /// </summary>
        ELE_FAULT_FLASH_KEY_VIOLATION,
    }
    #endregion
}
