/*
 * A packed payload holding one 16-bit flags word that acknowledges stream data.
 */
using System;
using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSStrmAck
    {
        public UInt16 myFlags;
    };

};
