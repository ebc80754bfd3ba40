/*
 * Describes a data export tool that is shown as a modal dialog.
 */
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public interface IDataExportTool
    {
        DialogResult ShowDialog();
    }
}
