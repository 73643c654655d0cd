/*
 * Packs a connection handle in the low nibble, a two-bit role field and four readiness bits in the
 * top nibble into one flags word.
 */
using System;

namespace NorraVio.Shared
{
    /// <summary>
    /// Definitions for device status
    /// </summary>
    [Flags]
    public enum BRModuleFlags
    {
        BR_MOD_FLG_NONE = 0x000,
        //Handle
        BR_MOD_FLG_HNDL_MSK = 0x00F,
        /// <summary>
        /// Read the role as flags AND this mask, then compare the result with a role value.
        /// </summary>
        BR_MOD_FLG_ROLE_MSK = 0x030,
        BR_MOD_FLG_ROLE_UNKNOWN = 0x000,
        BR_MOD_FLG_ROLE_MASTER = 0x010,
        BR_MOD_FLG_ROLE_SLAVE = 0x020,

        //Ready
        BR_MOD_FLG_VER_OK = 0x8000,
        BR_MOD_FLG_ADDR_OK = 0x4000,
        BR_MOD_FLG_TYPE_OK = 0x2000,
        BR_MOD_FLG_STATE_OK = 0x1000,
        BR_MOD_FLG_RDY_MSK = 0xF000
    }

}
