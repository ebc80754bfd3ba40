/*
 * Holds one integer preset state, which is zero when the constructor is called without an
 * argument.
 */
using ClientPlatform;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace WorkstationUI_WPF
{
    public class PresetProfileInfo
    {
        public int presetState { get; set; }

        public PresetProfileInfo(int state = 0)
        {
            presetState = state;
        }
    }
}
