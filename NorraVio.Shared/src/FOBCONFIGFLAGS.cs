/*
 * Command, status and address-size codes for the fob configuration exchange. Command and status
 * both use bit 0 for bilateral.
 */
using System;

namespace NorraVio.Shared
{
    [Flags]
    public enum FobConfigCommandEnum
    {
        FCFG_CMD_NONE = 0b0000,
        FCFG_CMD_BILATERAL = 0b0001,
        FCFG_CMD_SET = 0b0010,
    }

    [Flags]
    public enum FobConfigStatusEnum
    {
        FCFG_STS_NONE = 0b0000,
        FCFG_STS_BILATERAL = 0b0001,
        FCFG_STS_ERROR = 0b0010,
    }

    [Flags]
    public enum FobConfigConstantsEnum
    {
        /// <summary>
        /// Six bytes.
        /// </summary>
        FCFG_ADDR_SZ = 6,
    }
}
