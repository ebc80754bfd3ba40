/*
 * Shows an auto-calibration setup dialog and exposes the chosen MasterAutoCalSetting.
 */
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public interface IAutoCalSetupWindow
    {
        DialogResult ShowDialog();

        MasterAutoCalSetting AutoCalSettings { get; }
    }
}
