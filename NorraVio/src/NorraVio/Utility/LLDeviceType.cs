/*
 * Turns text into LLDeviceTypeEnum values, returning LLDT_UNKNOWN instead of throwing on bad
 * input, and checks a raw record pointer through LLDeviceTypeRecordCheck.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace NorraVio.Utility
{
    public static class LLDeviceType
    {
        public static LLDeviceTypeEnum ParseType ( string type )
        {
            try
            {
                // The match is case-sensitive. A null, empty or unknown name, or an out-of-range
                // number, falls to LLDT_UNKNOWN. A numeric string in range parses even if no
                // member has that value.
                return ( LLDeviceTypeEnum ) Enum.Parse ( typeof ( LLDeviceTypeEnum ), type );
            }
            catch ( ArgumentNullException )
            {
                return LLDeviceTypeEnum.LLDT_UNKNOWN;
            }
            catch ( ArgumentException )
            {
                return LLDeviceTypeEnum.LLDT_UNKNOWN;
            }
            catch ( OverflowException )
            {
                return LLDeviceTypeEnum.LLDT_UNKNOWN;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool Verify ( IntPtr data )
        {
            // The pointer is handed over unchanged. Only a return value of exactly 1 counts as
            // true, so any other result gives false.
            return LLDeviceTypeRecordCheck.Verify ( data.ToPointer ( ) ) == 1;
        }
    }
}
