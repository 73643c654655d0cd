using System;
using System.Runtime.InteropServices;

namespace NorraVio.Utility
{
    /// <summary>
    /// A device-type record as the device reports it: version, type, then the serial bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct LLDeviceTypeRecord
    {
        public int myVersion;
        public int myDeviceType;
        public fixed byte mySerial[(int)LLDeviceTypeConstants.LLDT_SERIAL_SZ];
    }

    /// <summary>
    /// Checks a device-type record that LLDeviceType.Verify is given.
    /// </summary>
    internal static unsafe class LLDeviceTypeRecordCheck
    {
        /// <summary>
        /// Returns 1 for a version 1 record of a known device type, else 0.
        /// </summary>
        internal static int Verify(void* data)
        {
            if (data == null)
                return 0;

            LLDeviceTypeRecord* record = (LLDeviceTypeRecord*)data;
            if (record->myVersion != (int)LLDeviceTypeConstants.LLDT_VER_1)
                return 0;

            LLDeviceTypeEnum type = (LLDeviceTypeEnum)record->myDeviceType;
            if (type == LLDeviceTypeEnum.LLDT_UNKNOWN || !Enum.IsDefined(typeof(LLDeviceTypeEnum), type))
                return 0;

            return 1;
        }
    }
}
