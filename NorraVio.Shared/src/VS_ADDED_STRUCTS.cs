using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    //THIS IS THE CURRENT FORMAT.  AS OF THIS WRITING APR-20
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSConfig
    {
        /// <summary>
        /// Seven bytes when packed: six of adjustable config and one of deadband.
        /// </summary>
        public VSAdjustableConfig myAdjustableConfig;
        public byte myMinDeadband;
    };

    /// <summary>
    /// 0xC8 is 200. With VAC_SCALE 10, that gives 20.0 and the user minimum 0x0A gives 1.0.
    /// </summary>
    public enum VSConfigDefaults
    {
        //Configuration defaults
        /// <summary>
        /// The vsc configuration dflt system maximum
        /// </summary>
        VS_CFG_DFLT_SYS_MAX = 0xC8,

        /// <summary>
        /// The vsc configuration dflt system minimum
        /// </summary>
        VS_CFG_DFLT_SYS_MIN = 0x0,

        /// <summary>
        /// The vsc configuration dflt user maximum
        /// </summary>
        VS_CFG_DFLT_USR_MAX = 0xC8,

        /// <summary>
        /// The vsc configuration dflt user minimum
        /// </summary>
        VS_CFG_DFLT_USR_MIN = 0X0A,

        /// <summary>
        /// The vsc configuration dflt USP
        /// </summary>
        VS_CFG_DFLT_USP = 80,                                   //USP 8.0

        /// <summary>
        /// The vsc configuration dflt LSP
        /// </summary>
        VS_CFG_DFLT_LSP = 40,                                   //LSP 4.0

        /// <summary>
        /// This 40 sets the least deadband between USP and LSP, as the default pair 80/40 shows.
        /// </summary>
        VS_CFG_MIN_DEADBAND = 40
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSUserConfig
    {
        /// <summary>
        /// USP is the upper setpoint and LSP the lower. Each byte is a value in tenths.
        /// </summary>
        public byte myUSP;
        public byte myLSP;
    };

}
