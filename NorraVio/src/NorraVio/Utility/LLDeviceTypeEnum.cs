/*
 * Declares device library constants and device type codes. LLDT_VER_1 and LLDT_ERR_NOT_SUPPORTED
 * both have the value 1.
 */
using System;

namespace NorraVio.Utility
{
    [Flags]
    public enum LLDeviceTypeConstants : int
    {
        LLDT_SERIAL_SZ = 16,
        LLDT_VER_1 = 1,
        LLDT_ERR_SUCCESS = 0,
        LLDT_ERR_NOT_SUPPORTED = 1,
        LLDT_ERR_FAIL = 4,
    }

    public enum LLDeviceTypeEnum : int
    {
        LLDT_UNKNOWN = 0,
        LLDT_COMMUNICATOR = 1,
        LLDT_G2_FOB = 2,
        LLDT_G2_LLVS = 3,
    }
}
