/*
 * Classifies a calibration meter as unsupported, built-in or external; Unsupported is the default
 * zero value.
 */
namespace WorkstationUI_WPF.peltavan.Models
{
    public enum CalMeterCategory
    {
        Unsupported,
        BuildIn,
        External
    }
}
