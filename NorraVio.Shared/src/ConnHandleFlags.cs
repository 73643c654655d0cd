/*
 * Packs connection type, pairing status and pairing type for a connection handle into the low four
 * bits of one word.
 */
using System;

namespace NorraVio.Shared
{
    /// <summary>
    /// Definitions for device status
    /// </summary>
    [Flags]
    public enum ConnHandleFlags
    {
        BR_CH_FLG_NONE = 0x000,
        /// <summary>
        /// Zero-valued members such as CLASSIC and NONE match any word under HasFlag, so mask the
        /// field and then compare.
        /// </summary>
        BR_CH_FLG_TYPE_MSK = 0x001,
        BR_CH_FLG_TYPE_CLASSIC = 0x000,
        BR_CH_FLG_TYPE_BLE = 0x001,
        BR_CH_FLG_PAIR_STS_MSK = 0x006,
        BR_CH_FLG_PAIR_STS_NONE = 0x000,
        BR_CH_FLG_PAIR_STS_UNAUTH = 0x002,
        BR_CH_FLG_PAIR_STS_AUTH = 0x004,
        BR_CH_FLG_PAIR_TYPE_MSK = 0x008,
        BR_CH_FLG_PAIR_TYPE_CLASSIC = 0x000,
        BR_CH_FLG_PAIR_TYPE_BLE = 0x008,
    }

}
