/*
 * Describes an auto-calibration setting with a cancel flag and a hardware check. It builds an
 * ICalCommand from the application and IO contexts.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public interface IAutoCalSetting
    {
        bool IsCancled { get; set; }

        bool IsValidHardware { get; }

        ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context);
    }
}
