using System;
using System.Runtime.InteropServices;

namespace NorraVio.Shared
{
    /// <summary>
    /// Seven bytes when packed: 2 + 1 + 1 + 1 + 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VSUofASensorDataRsp
    {
        public ushort myFlags;

        /// <summary>
        /// One byte each, so sodium above 255 mmol/L cannot be sent.
        /// </summary>
        public byte myHumidity_perc;        //Relative Humadity 1 - 100
        public byte myNa_mmolperL;          //Sodium concentration mmol/L
        /// <summary>
        /// mySequence lets the host spot dropped or repeated packets.
        /// </summary>
        public byte mySequence;

        //Unit is tenths of a degree C.  Thus 25.2C would be passed as 252
        public ushort myTemp_tenthsC;
    };


    [Flags]
    public enum VSUofASensorDataFlagsEnum
    {
        /// <summary>
        /// Each flag is tested on its own against myFlags.
        /// </summary>
        SNSRDTA_FLG_BATTERY_STATUS = 0x01,
        SNSRDTA_FLG_WATER_DROPLET = 0x02
    };
}
