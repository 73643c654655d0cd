using System;

namespace NorraVio.Shared
{
    public enum DevSerialStatusEnum
    {
        DSS_ERROR = 0,
        /// <summary>
        /// Success is 4 and error is 0; any other value is neither.
        /// </summary>
        DSS_SUCCESS = 4
    }

    public enum DevSerialCommandEnum
    {
        DSC_GET_SERIAL = 0x01,
		/// <summary>
		/// With no explicit value this becomes 0x02.
		/// </summary>
		DSC_SET_SERIAL
    }

    [Flags]
    public enum DevSerialConstantsEnum
    {
        /// <summary>
        /// The serial max size
        /// Supports a 14 character BillOfMaterials string for COTS Dongle
        /// </summary>
        SERIAL_MAX_SZ = 0x10
    }
}
