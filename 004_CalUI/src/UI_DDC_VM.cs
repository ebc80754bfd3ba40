/*
 * Presents display-control settings. It wraps the app context in a DisplayControlWrapper, exposes
 * a DDC_FilteredList built over that wrapper and a pre-checked, enabled show-title checkbox, and
 * offers a chart mode limited to four ChartSubType values.
 */
using CalMAN_Workflow;
using System.ComponentModel;
using System.Linq;
namespace CalUI
{
    public class UI_DDC_VM : INotifyPropertyChanged, I_DDC_Provider
    {
        public DisplayControlWrapper DDC_VM { get; private set; }
        public DDC_FilteredList ControlsList { get; private set; }
        public CheckBoxProperty ShowTitle { get; private set; }

        public ApplicationLicensing CurrentLicense { get; private set; }
        public ChartSubType[] DDC_Modes { get { return _DDC_Modes; } }
        private ChartSubType[] _DDC_Modes = new ChartSubType[] {
            ChartSubType.Controls_7Pt_Gamma,
            ChartSubType.Controls_7Pt_CoGamut,
            ChartSubType.Controls_15Pt_Gamma,
            ChartSubType.Controls_15Pt_CoGamut
        };
        public ChartSubType _DDC_Mode = ChartSubType.Controls_7Pt_Gamma;
        public ChartSubType DDC_Mode
        {
            get { return _DDC_Mode; }
            set
            {
                // Values outside DDC_Modes are dropped, but the notice is still raised, so a bound
                // selector re-reads the old mode and snaps back. For example, assigning any mode
                // not in the array leaves Controls_7Pt_Gamma in place.
                if (_DDC_Mode != value)
                {
                    if (DDC_Modes.Contains(value))
                        _DDC_Mode = value;
                    OnPropertyChanged(nameof(DDC_Mode));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public UI_DDC_VM(CalAppContext context)
        {
            CurrentLicense = context.LicensedFeatures;
            // The wrapper must exist before the filtered list, which is constructed over it.
            DDC_VM = new DisplayControlWrapper(context);
            ControlsList = new DDC_FilteredList(DDC_VM);
            ShowTitle = new CheckBoxProperty(CheckBoxTypes.SHOWTITLE);
            ShowTitle.IsRequested = true;
            ShowTitle.IsBoxEnabled = true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
