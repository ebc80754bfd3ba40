/*
 * Contract for a modal window that has an owner, carries a preset name, opens through ShowDialog
 * and can be shut through ForceClose.
 */
using System;
using System.Windows;

namespace WorkstationUI_WPF
{
    interface IRenamePresetWnd
    {
        Window Owner { get; set; }

        String PresetName { get; set; }

        bool? ShowDialog();

        void ForceClose();
    }
}
