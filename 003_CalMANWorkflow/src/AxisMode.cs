/*
 * Declares the three modes an axis can use: Fixed, Auto and Manual.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public enum AxisMode
    {
        Fixed,
        Auto,
        Manual
    }
}
