/*
 * Declares the hardware flyout kinds, from Meter at zero to DDC.
 */
namespace CalMAN_Workflow
{
    public enum HardwareFlyoutType
    {
        Meter = 0,
        MeterCal,
        Source,
        Display,
        DDC
    }
}
