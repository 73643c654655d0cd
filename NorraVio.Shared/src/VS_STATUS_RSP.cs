using System;

namespace NorraVio.Shared
{
    /// <summary>
    /// LLCP_VS_StatusRspPayload.myStatus
    /// </summary>
    [Flags]
    public enum VSStatusEnum
    {
        /// <summary>
        /// The vsstsrso mask
        /// </summary>
        VS_STSRSP_NONE = 0x0000,
        ///<summary>
        /// All of the mode bits: For Determining OFF state as well
        /// </summary>
        VS_STSRSP_MODE_MASK = (VS_STSRSP_MODE_ADAPTIVE_LEGACY | VS_STSRSP_MODE_STANDBY | VS_STSRSP_MODE_AUTO),

         /// <summary>
        /// The vsstsrso mask
        /// </summary>
        VS_STSRSP_MODE_IS_ADAPTIVE_MASK = 0x800E,

             /// <summary>
        /// The vsstsrso mask
        /// </summary>
        VS_STSRSP_MODE_NONE = 0x0000,

        /// <summary>
        /// The vsstsrs oama
        /// Indicates the system is in adaptive mode
        /// </summary>
        VS_STSRSP_MODE_ADAPTIVE_LEGACY = 0x0002,

        /// <summary>
        /// The vsstsrs oamauto
        /// Indicates the system is on the automatic model.
        /// </summary>
        VS_STSRSP_MODE_AUTO = 0x0004,

        /// <summary>
        /// The vsstsrs oamadaptive
        /// Indicates the system is in adaptive mode
        /// </summary>
        VS_STSRSP_MODE_ADAPTIVE = 0x8004,

        /// <summary>
        /// The vsstsrso amstby
        /// Indicates the system is on standby mode
        /// </summary>
        VS_STSRSP_MODE_STANDBY = 0x0008,

        /// <summary>
        /// The vsstsrso mamoff
        /// Indicates the system is in off mode.  There should be no power uness errors.
        /// </summary>
        VS_STSRSP_MODE_OFF = (VS_STSRSP_MODE_ADAPTIVE_LEGACY | VS_STSRSP_MODE_STANDBY | VS_STSRSP_MODE_AUTO),

        /// <summary>
        /// The vsstsrs oareset
        /// Indicate there was a critical power failure.
        /// </summary>
        VS_STSRSP_VACUUM_LEAK = 0x0010,

        /// <summary>
        /// The vsstsrs oarstbyfrlnkfl
        /// Indicates the system is on standby mode as a result of a leak
        /// </summary>
        VS_STSRSP_SYSTEM_CHARGING = 0x0020,

        /// <summary>
        /// The vsstsrs adapt enabled
        /// Indicates adaptive mode is active (host can not change)
        /// </summary>
        VS_STSRSP_ADPT_ENBLD = 0x0040,

        /// <summary>
        /// The adaptive state machine is currently active (vacuum is changing)
        /// </summary>
        VS_STSRSP_ADPT_IS_ACTIVE = 0x0080,
    };

    //ERROR INDICATORS ARE IN THE FAULTS VARIABLE
    [Flags]
    public enum VSStatusErrorEnum
    {
        /// <summary>
        /// The none
        /// </summary>
        VS_ERROR_NONE = 0x00,

        /// <summary>
        /// One or more pumps are momentarily not starting on the first try.
        /// </summary>
        VS_ERROR_PUMP_STALL = 0x001,

        /// <summary>
        /// The vssrsf temp
        /// </summary>
        VS_ERROR_TEMP = 0x02,

        /// <summary>
        /// From 0x03 on these are codes, not single bits: 0x03 equals PUMP_STALL | TEMP, so compare
        /// whole values.
        /// </summary>
        VS_ERROR_MOTION_FAIL = 0x03,

        VS_ERROR_ADC_FAIL = 0x04,

        VS_ERROR_INTRNL_FLASH_FAIL = 0x05,

        VS_ERROR_RF_VERSION = 0x06,
        
        VS_ERROR_VAC_FAIL = 0x07,
        
        VS_ERROR_BATT_FAIL = 0x08,

        VS_ERROR_XTRNL_FLASH_FAIL = 0x09,

        /// <summary>
        /// The vssrsf soft
        /// Indicates the software encountered a non-critical error and reset itself.  It is
        /// likely to have recovered.  The device may be in off mode or on standby because of
        /// this.
        /// </summary>
        VS_ERROR_SOFT = 0x10,

        /// <summary>
        /// MAX is 0x09. SOFT (0x10) sits above it.
        /// </summary>
        VS_ERROR_MAX = VS_ERROR_XTRNL_FLASH_FAIL
    };
}
