using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    //THIS IS THE CURRENT FORMAT.  AS OF THIS WRITING APR-20
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSAdjustableConfig
    {
        /// <summary>
        /// Six bytes in all: four for the prosthetist limits, then the user setpoints.
        /// </summary>
        public VSProsthetistConfig myProsthetistConfig;
        public VSUserConfig myUserConfig;
    };

    //THIS IS THE CURRENT FORMAT.  AS OF THIS WRITING APR-20
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSProsthetistConfig
    {
        /// <summary>
        /// User limits are expected to sit within system limits, with the same byte scale as
        /// VacuumConstants.
        /// </summary>
        public byte mySystemMax;
        public byte mySystemMin;
        public byte myUserMax;
        public byte myUserMin;
    };
}
