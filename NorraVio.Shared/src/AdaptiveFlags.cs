using System;

namespace NorraVio.Shared
{
    /// <summary>
    /// Definitions for device status
    /// </summary>
    [Flags]
    public enum AdaptiveFlags
    {
        //none are set.  Not in adaptive mode
        AF_NONE = 0x0000,

        /// <summary>
        /// Bit 0 alone turns adaptive mode on; the orientation bits can be set while it is clear.
        /// </summary>
        AF_ENABLED = 0x0001,

        // bits 4 - 6: loc (none, medial, lateral, anterior, posterior, distal)
        AF_LOC_MSK = 0x0070,
        /// <summary>
        /// The location is a 3-bit number, not independent flags: mask with AF_LOC_MSK and compare,
        /// e.g. 0x0030 is anterior.
        /// </summary>
        AF_LOC_NONE = 0x0000,
        AF_LOC_MEDIAL = 0x0010,
        AF_LOC_LATERAL = 0x0020,
        AF_LOC_ANTERIOR = 0x0030,
        AF_LOC_POSTERIOR = 0x0040,
        AF_LOC_DISTAL = 0x0050,

        // bits 8 - 10: rot (none, medial, lateral, anterior, posterior, distal, proximal)
        AF_ROT_MSK = 0x700,
        /// <summary>
        /// Rotation is a 3-bit number in bits 8-10: mask with AF_ROT_MSK before comparing, since
        /// 0x300 is anterior and not medial plus lateral.
        /// </summary>
        AF_ROT_NONE = 0x000,
        AF_ROT_MEDIAL = 0x100,
        AF_ROT_LATERAL = 0x200,
        AF_ROT_ANTERIOR = 0x300,
        AF_ROT_POSTERIOR = 0x400,
        AF_ROT_DISTAL = 0x500,
        AF_ROT_PROXIMAL = 0x600,

        // bit 12: is left (not right)
        AF_IS_LEFT = 0x1000,

        // bit 13: is back
        AF_IS_BK = 0x2000,

        // bit 14: is side mount
        AF_IS_SIDE_MOUNT = 0x4000,

        // Orientation block
        AF_ORIENT_MSK = (AF_LOC_MSK | AF_ROT_MSK | AF_IS_LEFT | AF_IS_BK | AF_IS_SIDE_MOUNT),

        /// <summary>
        /// AF_MASK is 0x7771, every defined bit.
        /// </summary>
        AF_MASK = (AF_ORIENT_MSK | AF_ENABLED),
    }
}
