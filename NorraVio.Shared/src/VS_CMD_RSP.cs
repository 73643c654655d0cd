using System;

namespace NorraVio.Shared
{
    /// <summary>
    /// Mode bits 1-2 are a 2-bit value: mask with VS_CMD_MODE_MASK (0x06) and compare. ADAPTIVE
    /// (0x06) holds both AUTO and STANDBY.
    /// </summary>
    [Flags]
    public enum VSCommandEnum
    {
        /// <summary>
        /// No command is requested 
        /// </summary>
        VS_CMD_NONE = 0x00,

        /// <summary>
        /// Forces mode change
        /// </summary>
        VS_CMD_CHANGE_MODE = 0x01,

        /// <summary>
        /// The vs c md modem mask
        /// </summary>
        VS_CMD_MODE_MASK = (VS_CMD_MODE_ADAPTIVE | VS_CMD_MODE_STANDBY | VS_CMD_MODE_AUTO),

         /// <summary>
        /// The vs c md off
        /// </summary>
        VS_CMD_MODE_NONE = 0x00,

        /// <summary>
        /// The vs c md automatic
        /// </summary>
        VS_CMD_MODE_AUTO = 0x02,

        /// <summary>
        /// The vs c md standby
        /// </summary>
        VS_CMD_MODE_STANDBY = 0x04,

        /// <summary>
        /// The vs c md adaptive
        /// </summary>
        VS_CMD_MODE_ADAPTIVE = 0x06,

        /// <summary>
        /// Forces new configuration
        /// </summary>
        VS_CMD_SET_CONFIG = 0x10,

        /// <summary>
        /// Forces Volume State Change
        /// </summary>
        VS_CMD_SET_VOLUME = 0x20,

        /// <summary>
        /// The vs c md default mode
        /// </summary>
        VS_CMD_SET_DFLT_MODE = 0x40,
    };

    /// <summary>
    /// Several bits can be set together, one for each effect of the command.
    /// </summary>
    [Flags]
    public enum VSCommandStatusEnum
    {
        /// <summary>
        /// The none
        /// </summary>
        VS_CMD_STS_NONE = 0x0,

        /// <summary>
        /// The vscodmode changed.  Something visible to the user due to a mode change, including
        ///  system pressure modulation, LED flashings, or system shutdown sequences.
        /// </summary>
        VS_CMD_STS_MODE_CHGD = 0x01,

        /// <summary>
        /// The vscocfgd.  The system configuration has changed.  Default volume is 40%
        /// </summary>
        VS_CMD_STS_CFG_CHGD = 0x02,

        /// <summary>
        /// The vscovolchgd. The default volume has been changed.
        /// </summary>
        VS_CMD_STS_VOL_CHGD = 0x04,

        /// <summary>
        /// The vscodfltmodechg.  The default mode has been changed.
        /// </summary>
        VS_CMD_STS_DFLT_MODE_CHGD = 0x08,

        /// <summary>
        /// The vscocfgadjcrid.  Configuration values have been limited to the prosthetist's setting
        /// </summary>
        VS_CMD_STS_CFG_ADJ_CLRD = 0x10,
    };
}
