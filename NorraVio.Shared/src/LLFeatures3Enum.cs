using System;

namespace NorraVio.Shared
{
    /// <summary>
    /// Feature flags to be tested when taking action based on knowledge of the functional
    /// support of the LL protocol.
    /// </summary>
    [Flags]
    public enum LLFeatures3Enum
    {
        /// <summary>
        /// All present
        /// </summary>
        VS_FEAT3_NONE = 0x0000,
    }
}
