using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// This is the ony packet that fits in a normal PDU with room for the 3 byte command header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSCmdReq
    {
        /// <summary>
        /// Eight bytes when packed: six of config, then the command and the volume. This fits
        /// inside the 22-byte limit.
        /// </summary>
        public VSAdjustableConfig myConfig;	    //this is bytes maximum to fit in den 22 byte PDU with two byte header.  705-04-20
        /// <summary>
        /// This carries VSCommandEnum bits in one byte.
        /// </summary>
        public byte myCommand;                          //see VS_CMD_XXX
        public byte myVolume_perc;                      // [%]
    };
}
