using System;
using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// This is the only L&L protocol request packet that carries more than one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LLFirmwareInitReq
    {
        /// <summary>
        /// With Pack = 1 this is 10 bytes. Field order is the wire order.
        /// </summary>
        public uint mySize;
        /// <summary>
        /// Holds LLFirmwareInitCommandEnum bits.
        /// </summary>
        public ushort myCommand;
        public ushort myImageID;
        public ushort mySlotIdx;
    };


    /// <summary>
    /// Sixteen bytes when packed: 4 + 2*4 + 1 + 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LLFirmwareInitRsp
    {
        /// <summary>
        /// Holds LLFirmwareInitSlotEnum bits.
        /// </summary>
        public uint mySlotFlags;
        public ushort myAppID;
        public ushort myAppRevision;
        public ushort mySlotCnt;
        public ushort mySlotIdx;

        /// <summary>
        /// Both bytes hold one value each, from the status and error enums.
        /// </summary>
        public byte myStatus;
        public byte myError;
    };

    /// <summary>
    /// Command sent to master slot to request programming mode etc.
    /// </summary>
    [Flags]
    public enum LLFirmwareInitCommandEnum
    {
        LL_FWINIT_FLG_NONE = 0x00000,

        /// <summary>
        /// START and END bracket a programming session. The other bits ask about slots.
        /// </summary>
        LL_FWINIT_FLG_START = 0x0001,
        LL_FWINIT_FLG_END = 0x0002,
        LL_FWINIT_FLG_SLOTS_RCVD = 0x0004,

        //Requests retrieval of firmware update information about this specific
        //slot. myOffset variable will reference the desired slot number.  The
        //response message will contain the requested information.
        LL_FWINIT_FLG_SLOT_RQST = 0x0008,

        LL_FWINIT_FLG_SLOT_CNT = 0x0010,
        /// <summary>
        /// 0x001C covers SLOTS_RCVD, SLOT_RQST and SLOT_CNT.
        /// </summary>
        LL_FWINIT_FLG_SLOT_MSK = 0x001C,


    }

    /// <summary>
    /// Error status of the BTLE module.
    /// </summary>
    public enum LLFirmwareInitErrorEnum
    {
        /// <summary>
        /// The none
        /// </summary>
        LL_FWINIT_ERR_NONE = 0,

        /// <summary>
        /// The ll fie enter.  Inapropriate for state machine status
        /// </summary>
        LL_FWINIT_ERR_ENTER = 0x01,

        /// <summary>
        /// The ll fie init
        /// </summary>
        LL_FWINIT_ERR_INIT = 0x02,

        /// <summary>
        /// The ll fie slot information
        /// </summary>
        LL_FWINIT_ERR_SLOT_INFO = 0x03,

        /// <summary>
        /// The ll fie erase
        /// </summary>
        LL_FWINIT_ERR_ERASE = 0x04,

        /// <summary>
        /// The ll fie write
        /// </summary>
        LL_FWINIT_ERR_WRITE = 0x05,

        /// <summary>
        /// The ll fie verify
        /// </summary>
        LL_FWINIT_ERR_VERIFY = 0x06,

        /// <summary>
        /// The ll fiere quest
        /// </summary>
        LL_FWINIT_ERR_REQUEST = 0x07,

        /// <summary>
        /// The ll fie bas state
        /// </summary>
        LL_FWINIT_ERR_BAD_STATE = 0x08,

        LL_FWINIT_ERR_BAD_IMAGE = 0x09,

        LL_FWINIT_ERR_STATUS = 0x0A,
    }

    public enum LLFirmwareInitIdentityEnum
    {
        /// <summary>
        /// An ID of 0xFFFF for both app and revision means the slot has no known image.
        /// </summary>
        LL_FWINIT_UNKNOWN_APP = 0xFFFF,
        LL_FWINIT_UNKNOWN_REV = 0xFFFF,
    }


    /// <summary>
    /// Slot specific information flags to identify the current state.  For now apps will
    /// have to validate our state logic based on these bits.
    /// </summary>
    [Flags]
    public enum LLFirmwareInitSlotEnum
    {
        LL_FWINIT_SF_NONE = 0x00,

        LL_FWINIT_SF_SLOT_VALID = 0x0001,   //There is a slot in this location
        LL_FWINIT_SF_HDR_VALID = 0x0002,    //The header is valid
        LL_FWINIT_SF_IMG_VALID = 0x0004,    //The image checksum was valid at boot up
        LL_FWINIT_SF_LOAD_ME = 0x0008,      //This slot is going to be next to run.
        /// <summary>
        /// A slot can run only when all three validity bits are set. LOAD_ME marks the one to start
        /// next.
        /// </summary>
        LL_FWINIT_SF_ALL_OK = (LL_FWINIT_SF_SLOT_VALID | LL_FWINIT_SF_HDR_VALID | LL_FWINIT_SF_IMG_VALID),

        LL_FWINIT_SF_SLOT_CNT = 0x0010,
        LL_FWINIT_SF_SLOT_INFO = 0x0020,
        /// <summary>
        /// 0x0030 covers the SLOT_CNT and SLOT_INFO bits, which say what the response holds.
        /// </summary>
        LL_FWINIT_SF_SLOT_MSK = 0x0030,
    }

    /// <summary>
    /// Error status of the BTLE module.
    /// </summary>
    public enum LLFirmwareInitStatusEnum
    {
        /// <summary>
        /// The none
        /// </summary>
        LL_FWINIT_STS_NONE = 0x00,

        /// <summary>
        /// The ll fis enter
        /// </summary>
        LL_FWINIT_STS_ENTER = 0x01,

        /// <summary>
        /// The ll fis slot information
        /// </summary>
        LL_FWINIT_STS_SLOT_INFO = 0x02,

        /// <summary>
        /// The ll fis image information
        /// </summary>
        LL_FWINIT_STS_IMG_INFO = 0x03,

        /// <summary>
        /// The ll fis erase
        /// </summary>
        LL_FWINIT_STS_ERASE = 0x04,

        /// <summary>
        /// The ll fis program
        /// </summary>
        LL_FWINIT_STS_PROGRAM = 0x05,

        /// <summary>
        /// The ll fis verify
        /// </summary>
        LL_FWINIT_STS_VERIFY = 0x06,

        /// <summary>
        /// The ll fis complete
        /// </summary>
        LL_FWINIT_STS_COMPLETE = 0x07,

        /// <summary>
        /// ABORT is 0xFF, outside the ordered progress codes 0x00 to 0x07.
        /// </summary>
        LL_FWINIT_STS_ABORT = 0xFF,
    }

}
