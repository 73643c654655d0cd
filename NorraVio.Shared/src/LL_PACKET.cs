using System;
using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// Four-byte header when packed. The payload follows it, up to LL_PKT_MAX_SZ.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LLPktHdr
    {
        public UInt16 myOpCode;
        public UInt16 myCRC;
    };

    public enum LLPacketConstantsEnum
    {
         //Maximum payload size that doesn't exceed the default PDU size across BTLE
        LL_PKT_MAX_SZ = 22,
    }
}
