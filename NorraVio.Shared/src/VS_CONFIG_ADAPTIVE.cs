using System;
using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// Possible configuration flags.  Flags should each be tested separately.
    /// </summary>
    [Flags]
    public enum VSAdaptiveCommandEnum
    {
        /// <summary>
        /// Each bit asks for one part of VSAdaptiveConfig to be set or read. The status enum echoes
        /// each bit at the same value.
        /// </summary>
        VS_ACMD_NONE = 0,

        //Changes Adaptive things specified in the configuration record.
        VS_ACMD_SET_FLAGS = 0x01,

        //Sets the inactivity delay configuration variables.
        VS_ACMD_SET_INACTV_DLY = 0x02,

        /// <summary>
        /// The vs ac md sets rest configuration
        /// </summary>
        VS_ACMD_SET_REST_CFG = 0x10,

        /// <summary>
        /// The vs ac md sets rest threshold
        /// </summary>
        VS_ACMD_SET_REST_THRESH = 0x20,

        /// <summary>
        /// The vs ac md get restore
        /// </summary>
        VS_ACMD_GET_REST = 0x40,

        VS_ACMD_SET_ORIENT = 0x0080,
    };

    /// <summary>
    /// Scaling of the adaptive thresholds
    /// </summary>
    [Flags]
    public enum VSAdaptiveCommandConstants
    {
        /// <summary>
        /// Scale is 1 &lt;&lt; 20 = 1048576. A threshold value divided by this gives its whole
        /// part.
        /// </summary>
        VS_ACMDC_THRESHOLD_SCALE = (1 << VS_ACMDC_THRESHOLD_SHIFT),
        VS_ACMDC_THRESHOLD_SHIFT = 20,
    };

    /// <summary>
    /// Configuration status. Flags should each be tested separately.
    /// </summary>
    [Flags]
    public enum VSAdaptiveStatusEnum
    {
        /// <summary>
        /// The none
        /// </summary>
        VS_ASTS_NONE = 0,

        /// <summary>
        /// The vssa flags changing
        /// </summary>
        VS_ASTS_FLAGS_CHGNG = 0x01,

        /// <summary>
        /// The vssa inactv delay chgng
        /// </summary>
        VS_ASTS_INACTV_DLY_CHGNG = 0x02,

        /// <summary>
        /// The vssa rest configuration chgng
        /// </summary>
        VS_ASTS_REST_CFG_CHGNG = 0x10,

        /// <summary>
        /// The vssa rest threshold chgng
        /// </summary>
        VS_ASTS_REST_THRESH_CHGNG = 0x20,

        /// <summary>
        /// The vssa rest rtrvd
        /// </summary>
        VS_ASTS_REST_RTRVD = 0x40,

        /// <summary>
        /// NOT_SUPPORTED (0x0100) has no command bit of its own. It answers VS_ACMD_SET_ORIENT.
        /// </summary>
        VS_ASTS_ORIENT_CHGNG = 0x0080,
        VS_ASTS_ORIENT_NOT_SUPPORTED = 0x0100,
    };

    /// <summary>
    /// These are in tenths of the vacuum unit, like VSUserConfig, so 80 means 8.0.
    /// </summary>
    public enum VSAdaptiveConfigDefaults
    {
        /// <summary>
        /// The vsacd rest usp
        /// NOTE: Rest at or below this value for the rest threshold vacuum level
        /// is satisfied otherwise the system will increase it's thresholds one at
        /// a time starting at the lowest.
        /// </summary>
        VSACD_REST_USP = 80,

        /// <summary>
        /// The vsacd rest lsp
        /// </summary>
        VSACD_REST_LSP = 40,

        /// <summary>
        /// The vsacd rest threshold (20.0% inHg)
        /// This is the vacuum threshold the system hopes will maintain the rest vacuum
        /// for the time specified by VSACD_INACTIVE_DLY socket specific inactivity
        /// standby time.  If this threshold proves too small (ie the standby delay time
        /// elapses without user activity), the system will automatically update the
        /// thresholds for the higher levels hoping the socket will naturally settle
        /// at a higher vacuum level over time for the current conditions.
        /// </summary>
        VSACD_REST_THRESHOLD = 2000,

        /// <summary>
        /// The vsacd inactive delay.  Three (3) minutes
        /// </summary>
        VSACD_INACTIVE_DLY = 180,

        /// <summary>
        /// The vsacd minimum range
        /// </summary>
        VSACD_MIN_RANGE = 20,
    }

    /// <summary>
    /// THIS IS THE CURRENT FORMAT AS OF FIRMWARE v205 APRIL-20-2012
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSAdaptiveConfig
    {
        /// <summary>
        /// With Pack = 1 this is 28 bytes: 4 + 16 + 4*2. The three reserved slots keep the layout
        /// fixed.
        /// </summary>
        public UInt16 myFlags;              //VSAdaptiveCommandEnum
        public UInt16 myInactiveDelay_sec;

        //Threshold parameters 
        public UInt32 myRestThreshold;          //filtered threshold from the adaptive state machine
        /// <summary>
        /// The reserved entries still take space on the wire and must stay.
        /// </summary>
        public UInt32 myReserved0Threshold;     //filtered threshold from the adaptive state machine
        public UInt32 myReserved1Threshold;     //filtered threshold from the adaptive state machine
        public UInt32 myReserved2Threshold;     //filtered threshold from the adaptive state machine

        //Configuration paramters - max and min values
        public VSUserConfig myRestConfig;       //range for the rest threshold
        /// <summary>
        /// The reserved entries still take space on the wire and must stay.
        /// </summary>
        public VSUserConfig myReserved0Config;  //range for the rest threshold
        public VSUserConfig myReserved1Config;  //range for the rest threshold
        public VSUserConfig myReserved2Config;  //range for the rest threshold
    };





}
