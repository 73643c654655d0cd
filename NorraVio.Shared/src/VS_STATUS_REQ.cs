using System;
using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// Two bytes holding VSStreamFlagsEnum bits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSStrmReq
    {
        public UInt16 myFlags;
    };

    [Flags]
    public enum VSStreamFlagsEnum
    {
        VS_STRM_NONE = 0,
        /// <summary>
        /// The low 4 bits are a sequence counter (0-15) and bits 4-7 an overflow count. The types
        /// are a 4-bit value in bits 8-11.
        /// </summary>
        VS_STRM_SEQ = 0x000F,

        //Stream type for this packet
        VS_STRM_TYPE_MSK = 0x0F00,
        VS_STRM_TYPE_NONE = 0x0000,
        /// <summary>
        /// Types are compared after masking with VS_STRM_TYPE_MSK; 0x0300 is emissions, not two
        /// types.
        /// </summary>
        VS_STRM_TYPE_VACCEL_20 = 0x0100,
        VS_STRM_TYPE_ADAPTIVE = 0x0200,
        VS_STRM_TYPE_EMISSIONS = 0x0300,
        VS_STRM_TYPE_ADVERSE_V2 = 0x0400,
        VS_STRM_TYPE_EVENT_LOG = 0x0500,
        
        //Flows into and out of other types upon mode change.
        VS_STRM_ENBL = 0x1000,          //Enable the next step in this type of stream.
        /// <summary>
        /// The high nibble holds control flags, each tested on its own.
        /// </summary>
        VS_STRM_INIT = 0x2000,          //Initialize the data structures and prepare to stream
        VS_STRM_DUMMY = 0x4000,         //Empty packet to be ACK'ed to same the dongle from sending stale data
        VS_STRM_IS_MOTION = 0x8000,

        /// <summary>
        /// Shift right by VS_STRM_OVERFLOW_SHIFT (4) to get a count of 0-15; 0x0030 gives 3.
        /// </summary>
        VS_STRM_OVERFLOW = 0x00F0       //Overflow in the current time segment
    };

    public enum VSStreamConstantsEnum
    {
        VS_STRM_OVERFLOW_SHIFT = 4,
        /// <summary>
        /// The maximum payload of 16 bytes leaves the 4-byte header within the 22-byte packet
        /// limit.
        /// </summary>
        VS_STRM_WINDOW_SZ = 0x08,
        VS_STRM_MAX_PAYLOAD_SZ = 0x10,  //Maximum number of bytes to send at a time.
    };

    /// <summary>
    /// Event log stream flags that indicate that status of the event log stream upon request.
    /// </summary>
    [Flags]
    public enum VSStreamEventLogFlagsEnum
    {
        /// <summary>
        /// The none
        /// </summary>
        VS_STRM_EVT_LOG_FLAGS_NONE = 0x00,

        /// <summary>
        /// The vssre eloe flagsnone
        /// An entry is being read.
        /// </summary>
        VS_STRM_EVT_LOG_FLAGS_BUSY = 0x01,

        /// <summary>
        /// The vssre eloe flags entry
        /// An entry is being returned in the payload
        /// </summary>
        VS_STRM_EVT_LOG_FLAGS_ENTRY = 0x02,

        /// <summary>
        /// The vssre eloe flags error
        /// An error occurred 
        /// </summary>
        VS_STRM_EVT_LOG_FLAGS_ERROR = 0x04,

        /// <summary>
        /// Event transfer complete
        /// </summary>
        VS_STRM_EVT_LOG_FLAGS_COMPLETE = 0x08,
    };

    /// <summary>
    /// The low nibble is a sample count (0-15); the next nibble is a format value.
    /// </summary>
    [Flags]
    public enum VSStreamAdverseFlagsEnum
    {
        VS_STRM_ADVERSE_FLAGS_NONE = 0x00,

        //4 bits for the actual number of samples in the packet
        VS_STRM_ADVERSE_SMPL_CNT_MSK = 0x000F,

        VS_STRM_ADVERSE_FRMT_MSK = 0x00F0,
        VS_STRM_ADVERSE_FRMT_DATA = 0x0000,
        VS_STRM_ADVERSE_FRMT_CALCS = 0x0010
    };

    public enum VSStreamAdaptiveConstantsEnum
    {
        VS_STRM_ADAPTIVE_SMPL_CNT = 3,
    };

    public enum VSStreamAdverseConstantsEnum
    {
        /// <summary>
        /// 1 &lt;&lt; 15 = 32768, used as the fixed-point scale of motion values.
        /// </summary>
        VS_STRM_ADVERSE_MOTION_SCALE = (1 << 15),
        /// <summary>
        /// The flags sit at index 15 and the data starts at index 0 of a packet.
        /// </summary>
        VS_STRM_ADVERSE_IDX_FLAGS = 15,
        VS_STRM_ADVERSE_IDX_DATA = 0,
        VS_STRM_ADVERSE_SMPL_CNT = 5,
    };
}
