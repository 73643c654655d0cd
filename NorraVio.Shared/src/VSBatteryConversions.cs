/*
 * Maps a battery percentage linearly onto the 3.61 to 3.95 V operating range: 0 gives 3.61, 50
 * gives 3.78 and 100 gives 3.95, give or take float rounding; values above 100 are not clamped.
 */
using System;

namespace NorraVio.Shared {
    public static class VSBatteryConversions {
        private static float MAX_BATT_VOLTAGE = 3.95f;
        private static float MIN_BATT_VOLTAGE = 3.645f;
        private static float OPERATING_MIN_BATT_VOLTAGE = 3.61f;

        public static double PercentageToVoltage(byte perc) {
            double voltage = MAX_BATT_VOLTAGE;

            voltage -= OPERATING_MIN_BATT_VOLTAGE;
            voltage = (perc / 100d) * voltage;
            voltage = OPERATING_MIN_BATT_VOLTAGE + voltage;

            return voltage;
        }
    }
}
