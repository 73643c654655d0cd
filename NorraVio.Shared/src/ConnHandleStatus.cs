using System;

namespace NorraVio.Shared
{
    /// <summary>
    /// Definitions for device status
    /// </summary>
    [Flags]
    public enum ConnHandleStatus
    {
        /// <summary>
        /// The none
        /// </summary>
        BR_CH_STS_NONE = 0x00,
        /// <summary>
        /// The status is one value within the 0x1F mask, not a set of flags, so combining members
        /// gives no meaning.
        /// </summary>
        BR_CH_STS_MSK = 0x1F,

        /// <summary>
        /// Local module is the command master and BTLE is in command mode
        /// </summary>
        BR_CH_STS_CMD_MODE = 0x02,

        /// <summary>
        /// Local module is the command master and BTLE is in data mode
        /// </summary>
        BR_CH_STS_DATA_MODE = 0x04,

        /// <summary>
        /// Local module is the command master and BTLE is in data mode
        /// </summary>
        BR_CH_STS_REMOTE_CMD_MODE = 0x06,

        /// <summary>
        /// Local module is the data master and is in remote configuration mode.
        /// BTLE is enabled and local SPP RX buffer is OK.  The Link ACL is active
        /// or BTLE adv enabled to allow new connections.  Flag bit 0 can
        /// be used to determine connection type.  CMD bit should always be cleared
        /// by BTFIND when setting this state.
        /// </summary>
        BR_CH_STS_MODE_REMOTE = 0x0C,

        /// <summary>
        /// Local module is the data master and is in a remote configuration
        /// mode but the remote module does not support this feature.
        /// </summary>
        BR_CH_STS_MODE_NOT_SUPP = 0x0E,

        /// <summary>
        /// A BT address (classic or BLE) was appended but local is not paired
        /// </summary>
        BR_CH_STS_UNAUTH_REQ = 0x10,

        /// <summary>
        /// A BT address (classic or BLE) was appended and is paired, but
        /// connection is unauthorized.
        /// </summary>
        BR_CH_STS_AUTH_REQ = 0x12,

        /// <summary>
        /// Classic connection established but Serial Port service doesn't exist
        /// on remote (Typically because of a wrong address in local PDL).
        /// </summary>
        BR_CH_STS_SRVC_NOT_FOUND = 0x14,

        /// <summary>
        /// The maximum
        /// </summary>
        BR_CH_STS_MAX = 0x14,
    }

}
