/*
 * Shows a dialog to build an action, and exposes the resulting action string text.
 */
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public interface IActionCreator
    {
        DialogResult ShowDialog();

        string ActionStringText { get; }
    }
}
