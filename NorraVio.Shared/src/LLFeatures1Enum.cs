using System;

namespace NorraVio.Shared
{
    /// <summary>
    /// Feature flags to be tested when taking action based on knowledge of the functional
    /// support of the LL protocol.
    /// </summary>
    [Flags]
    public enum LLFeatures1Enum
    {
        /// <summary>
        /// The none
        /// </summary>
        VS_FEAT1_NONE = 0x0000,

        /// <summary>
        /// Feature: ability to read the data stream inside the loop using VS_CMD_RT_STRM
        /// </summary>
        VS_FEAT1_REAL_TIME = 0x0001,

        /// <summary>
        /// Feature: The adaptive class of firmware: v300 VS_STSRSP_ADAPT_ENBLD etc.
        /// </summary>
        VS_FEAT1_ADAPT_VACUUM = 0x0002,

        /// <summary>
        /// Feature: The adverse condition class of firmware
        /// </summary>
        VS_FEAT1_ADVERSE_CONDITIONS = 0x0004,

        /// <summary>
        /// Feature: Calibrated acceleration (9.81 equals one Earth-gravity load).
        /// </summary>
        /// <remarks>This made its debut in the stream data as of firmware version v305, earlier
        /// versions transferred an unsigned char miss-scaled by approximately 10.
        /// </remarks>
        VS_FEAT1_CLBRTD_ACCEL = 0x0008,

        /// <summary>
        /// Feature: Event log upload
        /// </summary>
        VS_FEAT1_STRM_EVT_LOG = 0x0010,

        /// <summary>
        /// Emissions informations
        /// </summary>
        VS_FEAT1_STRM_EMISSIONS = 0x0020,

        /// <summary>
        /// New ability using VS_STRM_SEQ section of status request to request the dongle
        /// send a standard packet of orientation bag information.
        /// </summary>
        VS_FEAT1_ORIENTATION = 0x0040,
    }
}
