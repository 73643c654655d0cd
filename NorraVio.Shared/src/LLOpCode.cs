namespace NorraVio.Shared
{
    /// <summary>
    /// All known protocol opcodes.
    /// </summary>
    public enum LLOpCode
    {
        /// <summary>
        /// This is 3338 decimal, far outside LLOP_MIN to LLOP_MAX, so range checks reject it.
        /// </summary>
        LLOP_RESERVED_DONGLE_CMD = 3338,

        /// <summary>
        /// The ll o vs status request. Prompts the Fob to send back a status response packet.  There is no payload
        /// </summary>
        LLOP_VS_STS_REQ = 0x0000,

        /// <summary>
        /// The ll o vs status response. Response from the Fob with the current status of the system.  For fobs
        /// </summary>
        LLOP_VS_STS_RSP = 0x0001,

        /// <summary>
        /// The ll o vs command request. Command request with details on what to change on the Fob
        /// </summary>
        LLOP_VS_CMD_REQ = 0x0002,

        /// <summary>
        /// The ll o vs command response. Response from the Fob with information only status in flags.
        /// </summary>
        LLOP_VS_CMD_RSP = 0x0003,

        LLOP_VS_STRM_REQ = 0x0004,

        LLOP_VS_STRM_RSP = 0x0005,

        LLOP_FW_INIT_REQ = 0x0006,

        LLOP_FW_INIT_RSP = 0x0007,

        LLOP_FW_DATA_REQ = 0x0008,

        LLOP_FW_DATA_RSP = 0x0009,

        /// <summary>
        /// The ll op event log request
        /// </summary>
        LLOP_VS_EVTLOG_REQ = 0x000a,

        /// <summary>
        /// The ll op event log response
        /// </summary>
        LLOP_VS_EVTLOG_RSP = 0x000b,

        /// <summary>
        /// The ll op device version request
        /// </summary>
        LLOP_DEV_VER_REQ = 0x000c,

        /// <summary>
        /// The ll op device version response
        /// </summary>
        LLOP_DEV_VER_RSP = 0x000d,

        /// <summary>
        /// The ll op device serial number request
        /// </summary>
        LLOP_DEV_SERIAL_REQ = 0x000E,

        /// <summary>
        /// The ll op device serial number response
        /// </summary>
        LLOP_DEV_SERIAL_RSP = 0x000F,

        /// <summary>
        /// For Acceleration based firmware BTLE communications
        /// </summary>
        LLOP_VS_STRM_ACK = 0x0010,

        /// <summary>
        /// The ll o fob configuration request
        /// </summary>
        LLOP_FOB_CONFIG_REQ = 0x0011,

        /// <summary>
        /// The ll o fob configuration response
        /// </summary>
        LLOP_FOB_CONFIG_RSP = 0x0012,

        /// <summary>
        /// Drain request
        /// </summary>
        LLOP_VS_DRAIN_REQ = 0x0013,

        /// <summary>
        /// Drain Response
        /// </summary>
        LLOP_VS_DRAIN_RSP = 0x0014,

        LLOP_UA_SENSOR_REQ = 0x0015,

        LLOP_UA_SENSOR_RSP = 0x0016,

        /// <summary>
        /// The ll obt feature request
        /// </summary>
        LLOP_FEAT_REQ = 0x0017,

        /// <summary>
        /// The ll o feature response
        /// </summary>
        LLOP_FEAT_RSP = 0x0018,

        /// <summary>
        /// The ll o adaptive configuration request
        /// </summary>
        LLOP_ADPT_CFG_REQ = 0x0019,

        /// <summary>
        /// The ll o adaptive configuration response
        /// </summary>
        LLOP_ADPT_CFG_RSP = 0x001A,

        /// <summary>
        /// The ll op minimum
        /// </summary>
        LLOP_MIN = 0x0000,

        /// <summary>
        /// The ll op maximum
        /// </summary>
        LLOP_MAX = 0x001A,
    }
}
