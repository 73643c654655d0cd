/*
 * Converts raw 12-bit ADC readings into physical units with integer arithmetic: the reading times
 * a full-scale factor, shifted right by 12 (divided by 4096), then scaled to a double, with
 * fractions truncated.
 */
#pragma warning disable S4487 // Unread "private" fields should be removed

using System;

namespace NorraVio.Shared {
    public enum ADCConstantsEnum : int {
        ADC_BITS = 12,
        ADC_MAX = 4095,
    }

    public enum AdaptiveConstants : int {
        AC_ACTIVITY_SCALE = 1048576,
        AC_THRESHOLD_SCALE = 1048576,
    }

    public static class VSAnalogConversions {
        public static double ToInchHg(ushort val) {
            return (((UInt32)val * 333) >> 12) / 10d;
        }
        public static double ToCelsius(ushort val) {
            // Example: a reading of 0 gives -11368316 / 4095 = -2776 (truncated toward zero), so
            // -277.6.
            return ((val - 2692) * 4223 / 4095) / 10d;
        }

        public static double ToBatteryVoltage(ushort val) {
            return (((UInt32)val * 6001) >> 12) / 1000d;
        }

        public static double ToPumpCurrent(ushort val) {
            return (((UInt32)val * 7502) >> 12) / 1000d;
        }
    }
} // NorraVio.Shared
