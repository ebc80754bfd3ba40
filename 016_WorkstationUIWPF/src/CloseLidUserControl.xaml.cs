/*
 * Lists external meter models with explicit, non-sequential integer codes, so casts between int
 * and this enum depend on these exact values.
 */
namespace WorkstationUI_WPF
{
    public enum ExternalMeters
    {
        METER_PR705 = 35,
        METER_PR715 = 36,
        METER_CA210 = 39,
        METER_PR701 = 52,
        METER_CEC6 = 59,
        METER_PR740 = 69,
        METER_CR100 = 74,
        METER_CR250 = 75,
        METER_PR730 = 85,
        METER_CR300 = 86,
    }
}
