/*
 * Keeps the vacuum value within one byte, 0 to 255, and starts it at the minimum.
 */
namespace NorraVio.Shared
{
    public enum VacuumConstants
    {
        VAC_MIN = 0,
        VAC_MAX = 255,

        VAC_INIT = VAC_MIN,
        VAC_SCALE = 10,
        VAC_ADJUST = 10,
    };
}
