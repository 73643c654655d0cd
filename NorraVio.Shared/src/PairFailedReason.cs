namespace NorraVio.Shared
{
    /// <summary>
    /// Reasons a pairing attempt failed
    /// </summary>
    public enum PairFailedReason
    {
        /// <summary>
        /// Zero means timeout, so a status left at its default reads as a timeout.
        /// </summary>
        BR_PFEVT_TIMEOUT = 0x00,
        BR_PFEVT_INVALID_KEY = 0x02,
        BR_PFEVT_IO = 0x06,
        BR_PFEVT_NOT_SUPPORTED = 0x0A,
        BR_PFEVT_KEY_SIZE = 0x0C,
        BR_PFEVT_UNKNOWN = 0x0E,
        /// <summary>
        /// MAX equals UNKNOWN; valid codes run from 0x00 to 0x0E.
        /// </summary>
        BR_PFEVT_MAX = 0x0E,
    }
}
