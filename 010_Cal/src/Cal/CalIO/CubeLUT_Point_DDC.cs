/*
 * Represents one 3D LUT grid point whose values live on a display. Getters read the display at the
 * point's indices, and setters queue an asynchronous command that writes the full RGB triplet.
 * Unconfirmed writes are kept as pending values so that successive single-channel writes build on
 * each other, until the display's ControlsCommitted event reports it is no longer dirty.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class CubeLUT_Point_DDC : CubeLUT_Point
    {
        private CalDisplay display;
        /// <summary>
        /// These hold the last value written for each channel; null means fall back to what the
        /// display reports.
        /// </summary>
        private double? pendingRed, pendingGreen, pendingBlue;

        internal CubeLUT_Point_DDC(CalDisplay display, CubeLUT_Control parentLUT, ushort redIndex, ushort greenIndex, ushort blueIndex, bool is10Bit)
            : base(parentLUT, redIndex, greenIndex, blueIndex, is10Bit)
        {
            this.display = display;
            // The display's event holds a reference to this point, so the point stays reachable as
            // long as the display does.
            this.display.ControlsCommitted += _Display_ControlsCommitted;
        }

        private void _Display_ControlsCommitted(object sender, System.EventArgs e)
        {
            // All three flags take the display's state: if the display is still dirty after a
            // commit they stay set, otherwise they are cleared.
            IsRedDirty = display.IsControlsDirty;
            IsBlueDirty = display.IsControlsDirty;
            IsGreenDirty = display.IsControlsDirty;
            // Pending values are dropped only once the display is clean, so later writes then read
            // the other channels back from the display.
            if (!display.IsControlsDirty)
            {
                pendingRed = pendingGreen = pendingBlue = null;
            }
        }

        public override double Red
        {
            get
            {
                return display.Get_3D_LutVal_Red(RedIndex, GreenIndex, BlueIndex);
            }
            set
            {
                // The new value is compared with the value the display reports, not with
                // pendingRed, and an equal value sends nothing.
                if (Red != value)
                {
                    IsRedDirty = true;
                    ParentLUT.RequiredInterpolation = true;
                    // The command carries the other two channels as last sent, so a write still
                    // queued for another channel is reflected in this one.
                    pendingRed = value;
                    DirectHardwareCommand fastCmd = new DirectHardwareCommand(
                        new Set_3D_LUTPoint(display, LutspaceIndex, value, pendingGreen ?? Green, pendingBlue ?? Blue, display.IsFastUpdate));
                    IOManager.Instance.ExecuteAsyncCommand(fastCmd);
                }
            }
        }

        public override double Green
        {
            get
            {
                return display.Get_3D_LutVal_Green(RedIndex, GreenIndex, BlueIndex);
            }
            set
            {
                if (Green != value)
                {
                    IsGreenDirty = true;
                    ParentLUT.RequiredInterpolation = true;
                    // For example, after Red was set to 0.2, setting Green to 0.7 sends (0.2, 0.7,
                    // Blue as read from the display).
                    pendingGreen = value;
                    DirectHardwareCommand fastCmd = new DirectHardwareCommand(
                        new Set_3D_LUTPoint(display, LutspaceIndex, pendingRed ?? Red, value, pendingBlue ?? Blue, display.IsFastUpdate));
                    IOManager.Instance.ExecuteAsyncCommand(fastCmd);
                }
            }
        }

        public override double Blue
        {
            get
            {
                return display.Get_3D_LutVal_Blue(RedIndex, GreenIndex, BlueIndex);
            }
            set
            {
                if (Blue != value)
                {
                    IsBlueDirty = true;
                    ParentLUT.RequiredInterpolation = true;
                    pendingBlue = value;
                    DirectHardwareCommand fastCmd = new DirectHardwareCommand(
                        new Set_3D_LUTPoint(display, LutspaceIndex, pendingRed ?? Red, pendingGreen ?? Green, value, display.IsFastUpdate));
                    IOManager.Instance.ExecuteAsyncCommand(fastCmd);
                }
            }
        }

        protected override void DoSetRGB_Triplet(double red, double green, double blue)
        {
            // Recording all three first means a following single-channel setter builds its command
            // from this triplet.
            pendingRed = red;
            pendingGreen = green;
            pendingBlue = blue;
            display.Set_3D_LutVal(base.LutspaceIndex, red, green, blue, display.IsFastUpdate);
        }
    }
}
