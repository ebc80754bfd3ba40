/*
 * Bare holder pairing a run type with its display name and a checked flag; it raises no change
 * notices.
 */
using Cal.CalDB;
using Cal.CalIO;
using CalBinding;
using CalAppPlatform;
using System.Windows;
using Microsoft.Win32;
using System.Xml.Serialization;
namespace CalMAN_Workflow
{
    public class RunTypeCheckBox
    {
        public bool IsChecked { get; set; }
        public RunType RunType { get; set; }
        public string Name { get; set; }
    }
}
