using System;
using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// The command word holds DrainCommandEnum bits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSDrainReq
    {
        public UInt16 myCommand;
    };

    [Flags]
    public enum DrainCommandEnum
    {
        //Does nothing, provides a status response for status reporing
        DRN_CMD_NONE = 0,
        
        //Erases the drain information.  state.
        DRN_CMD_ERASE = 0x01,    
    }

    [Flags]
    public enum DrainStatusEnum
    {
        //Nothing is currently being processed
        DRN_STS_NONE = 0x0000,
        
        //Command has been processed
        DRN_STS_COMPLETE = 0x0001,  
        
        //Erase operation is complete
        DRN_STS_ERASED = 0x0002,
             
        /// <summary>
        /// The unchecked cast keeps 0x8000 as an int value for the enum.
        /// </summary>
        DRN_STS_ERROR = unchecked((int)0x8000)  
    };

    /// <summary>
    /// Here is the recently approved format of the drain data to be transported across BTLE
    /// This structure provides access to flags of various kinds to the app.
    /// </summary>

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSDrainRsp
    {
        /// <summary>
        /// Ten bytes when packed. Temperature is in tenths of a degree and signed, so −52 means
        /// −5.2 C.
        /// </summary>
        public UInt16 myStatus;
        public UInt32 myPumpOn_ms;
        
        public Int16 myTemp_tenthsC;
        public Int16 myCurr_mA;
    };
}
