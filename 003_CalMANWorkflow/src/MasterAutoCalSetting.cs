using System.Collections.Generic;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The auto calibration settings edited in the auto calibration setup window.
    /// </summary>
    public class MasterAutoCalSetting
    {
        public List<IAutoCalSetting> Settings { get; } = new List<IAutoCalSetting>();
    }
}
