/*
 * Command, status and size codes for the device version request and its response.
 */
using System;

namespace NorraVio.Shared
{
    public enum DevVersionCommandEnum
    {
        DVC_NONE = 0x00,
        DVC_GET_VERSION = 0x01
    }

    public enum DevVersionStatusEnum
    {
        DVS_ERROR = 0,
        /// <summary>
        /// Implicitly 1, the value after DVS_ERROR.
        /// </summary>
        DVS_SUCCESS
    }

    [Flags]
    public enum DevVersionConstantsEnum
    {
        RF_VER_SZ = 0x06,
    }
}
