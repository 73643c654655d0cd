using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// This is the ony packet that fits in a normal PDU with room for the 3 byte command header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LLFirmwareDataRsp
    {
        /// <summary>
        /// With Pack = 1 this is six bytes: four for the offset, then the status.
        /// </summary>
        public uint myOffset;
        public ushort myStatus;
    };



    /// <summary>
    /// Status response from module
    /// </summary>
    public enum LLFirmwareDataStatusEnum
    {
        LL_FWDATA_STS_NONE = 0x00,
        /// <summary>
        /// RESEND asks for the block at myOffset again. It differs from ERROR.
        /// </summary>
        LL_FWDATA_STS_OK = 0x01,
        LL_FWDATA_STS_RESEND = 0x02,
        LL_FWDATA_STS_ERROR = 0x03,
    }

    public enum LLFirwareDataConstantsEnum
    {
        /// <summary>
        /// Twelve bytes of image go in each data request.
        /// </summary>
        LL_FWDTA_SZ = 12
    }

}
