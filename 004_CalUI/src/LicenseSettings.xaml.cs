using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using CalMAN_Workflow;

namespace CalUI
{    /// <summary>
    /// Interaction logic for LicenseSettings.xaml
    /// </summary>
    public partial class LicenseSettings : UserControl
    {
        /// <summary>
        /// Holds the context passed to ChildContext so it can sit in DataContext behind
        /// ILicenseSettingsDataContext.
        /// </summary>
        private class SimpleLicenseSettingContext : ILicenseSettingsDataContext
        {
            public ChildWindowBaseVM LicenseContext { get; private set; }

            public SimpleLicenseSettingContext(ChildWindowBaseVM childBaseVM)
            {
                LicenseContext = childBaseVM;
            }//end of SimpleLicenseSettingContext
        }//end of SimpleLicenseSettingContext


        public ChildWindowBaseVM ChildContext
        {
            get
            {
                // DataContext can be set from outside to any object. Anything that does not
                // implement the interface reads back as null, and both click handlers then do
                // nothing.
                var dataContext = (DataContext as ILicenseSettingsDataContext);

                return (dataContext != null) ? dataContext.LicenseContext : null;
            }//end of get
            set
            {
                // A null value still gets wrapped, so the getter then returns null too.
                DataContext = new SimpleLicenseSettingContext(value);
            }//end of set
        }//end of ChildContext

        public LicenseSettings()
        {
            InitializeComponent();
        }//end of LicenseSettings()

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (ChildContext != null)
            {  //confirm that the user wants to do this
                // The device is read before the prompt, so the clear uses the device that was
                // current when the button was pressed.
                string currentDevice = ChildContext.Loader.LicenseControler.LicenseDevices;
                string titleString = CalAppPlatform.Localizer.LOC("THIS_WILL_REMOVE_ALL_LICENSES");
                titleString += Environment.NewLine + Environment.NewLine + CalAppPlatform.Localizer.LOC("ARE_YOU_SURE");
                // Only a Yes answer clears. No, or closing the box, leaves every license in place.
                if (Cal.CalIO.UI_IUserInteraction.GetUserResponse(titleString, CalAppPlatform.Localizer.LOC("ARE_YOU_SURE"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes)
                {
                    // The license calls run on the UI thread, so the wait cursor shows while they
                    // block.
                    this.Cursor = Cursors.Wait;
                    ChildContext.AppLicensing.ClearAllLicenses(currentDevice);
                    this.Cursor = Cursors.Arrow;
                }//end of if
            }//end of if (ChildContext != null)
        }//end of Remove_click

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (ChildContext != null)
            {
                this.Cursor = Cursors.Wait;
                var validLicense = ChildContext.AppLicensing.AddLicense(NewLicense.Text);
                this.Cursor = Cursors.Arrow;
                if (validLicense)
                {
                    // The text is cleared only on success, so a rejected key stays in the box to
                    // be corrected.
                    NewLicense.Text = "";
                }
                else
                {
                    Cal.CalIO.UI_IUserInteraction.ShowUserMessage(CalAppPlatform.Localizer.LOC("LICENSE_LICENSE_NOT_FOUND"), "", System.Windows.Forms.MessageBoxIcon.Asterisk);
                }//end of if validLicense
            }//end of if (ChildContext != null)
        }//end of Add_Click
    }//end of UserControl
}//end of namespace
