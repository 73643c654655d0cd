using System;

namespace NorraVio.Shared
{
    /// <summary>
    /// Configuration flags of the system
    /// </summary>
    [Flags]
    public enum LLVSConfigFlags
    {
        /// <summary>
        /// The mask is 0x07, but only bits 0 and 1 are named.
        /// </summary>
        VS_CFG_FLG_NONE = 0x00,
        VS_CFG_FLG_MASK = 0x07,
        VS_CFG_FLG_IS_BILATERAL = 0x01,
        VS_CFG_FLG_IS_LEFT = 0x02,
    }
}
