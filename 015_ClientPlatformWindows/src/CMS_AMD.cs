/*
 * Applies per-monitor color correction on AMD adapters through two channels: a 1D gamma ramp and a
 * 3x3 primaries matrix. The constructor asks the driver where the display's color-temperature data
 * comes from and picks a source gamut from it. That choice decides whether matrix writes are
 * possible at all. User ramps and matrices are stored in fields and pushed to hardware through
 * SetDeviceGammaRamp and SetAMDMatrix. The UserCMSEnabled switch swaps between the stored user
 * values and identity values without losing the stored ones. A ramp is sent either to the AMD
 * regamma or to the Windows device gamma ramp, and the other one is reset to default.
 */
using PRIRETIA.ADL;
using Cal.CalIO;
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Runtime.InteropServices;
using System.Threading;
using MathNet.Numerics.Interpolation;

namespace ClientPlatform.Windows
{
    public class CMS_AMD : IMonitorCMS, System.ComponentModel.INotifyPropertyChanged
    {
        #region Member Variables
        /// <summary>
        /// Starts enabled, so the first UserCMSEnabled change that has any effect is a switch to
        /// false.
        /// </summary>
        private bool _UserCMSEnabled = true;
        /// <summary>
        /// Holds the last ramp that was written to hardware successfully. It is kept even while CMS
        /// is disabled, so switching CMS back on restores it.
        /// </summary>
        private RAMP _UserRamp = RAMP.GetDefaultRamp();
        private MatrixCMS _UserMatrix = new MatrixCMS();

        /// <summary>
        /// The adapter and display indices are passed to every ADL call this class makes.
        /// </summary>
        private int iAdapterIndex;
        private int iDisplayIndex;

        private Monitor _Monitor;

        public event EventHandler LutChanged;
        /// <summary>
        /// Used to turn matrix rows into chromaticities. It is set only when SupportsMatrix becomes
        /// true, and SetAMDMatrix checks that flag before any use.
        /// </summary>
        private CalGamut sourceGamut;
        #endregion

        #region C'tor(s)
        public CMS_AMD(Monitor monitor, int adapterID, int displayID)
        {
            this._Monitor = monitor;
            this.iAdapterIndex = adapterID;
            this.iDisplayIndex = displayID;

            // The ADL return code is ignored. If neither source bit is set in the result, the
            // display is treated as having no matrix support.
            Color_Control_Flags flags = 0;
            ADL.ADL_Display_ColorTemperatureSource_Get(adapterID, displayID, ref flags);
            if ((flags & Color_Control_Flags.ADL_DISPLAY_COLOR_TEMPERATURE_SOURCE_EDID) == Color_Control_Flags.ADL_DISPLAY_COLOR_TEMPERATURE_SOURCE_EDID)
            {
                this.sourceGamut = GetGamutFromEDID(adapterID, displayID);
                this.SupportsMatrix = true;
            }
            else if ((flags & Color_Control_Flags.ADL_DISPLAY_COLOR_TEMPERATURE_SOURCE_USER) == Color_Control_Flags.ADL_DISPLAY_COLOR_TEMPERATURE_SOURCE_USER)
            {
                this.sourceGamut = CalGamut.GetD65();        //Actual sRGB or Rec709... not QE_sRGB
                this.SupportsMatrix = true;
            }
            else
            {
                // sourceGamut stays unset on this path, so matrix writes are skipped.
                this.SupportsMatrix = false;
            }
        }

        private static CalGamut GetGamutFromEDID(int adapterID, int displayID)
        {
            // The structure's own marshalled size is written into iSize before the call, and block
            // 0 of the EDID is requested.
            var edidVal = new ADLDisplayEDIDData();
            edidVal.Initialize();
            edidVal.iSize = Marshal.SizeOf(edidVal);
            edidVal.iBlockIndex = 0x00;  //Represents the block of text to grab

            ADL.ADL_Display_EdidData_Get(adapterID, displayID, ref edidVal);

            var parser = new EDID_Data(edidVal.cEDIDData);
            // When the EDID gives no chromaticity, the gamut falls back to D65 instead of
            // returning null. This keeps sourceGamut usable whenever SupportsMatrix is true.
            if (parser != null && parser.HasChromaticity)
            {
                var retVal = new CalGamut("AMD", true, true, null);
                retVal.Red.x = parser.RedX;
                retVal.Red.y = parser.RedY;
                retVal.Green.x = parser.GreenX;
                retVal.Green.y = parser.GreenY;
                retVal.Blue.x = parser.BlueX;
                retVal.Blue.y = parser.BlueY;
                retVal.White.x = parser.WhiteX;
                retVal.White.y = parser.WhiteY;
                // Called after all eight coordinates are assigned, so any derived gamut data is
                // computed from the complete set.
                retVal.ProcessGamutUpdate();
                return retVal;
            }

            return CalGamut.GetD65();
        }
        #endregion

        #region IMonitorCMS

        public RAMP DefaultGammaRamp
        {
            get { return RAMP.GetDefaultRamp(); }
        }

        public bool SupportsMatrix { get; private set; }

        public bool UserCMSEnabled
        {
            get { return this._UserCMSEnabled; }
            set
            {
                // Setting the current value again does nothing, so the hardware is not rewritten.
                // The return values of both pushes are ignored, and the field changes even if a
                // push fails.
                if (value != this._UserCMSEnabled)
                {
                    if (value)
                    {
                        this.SetDeviceGammaRamp(this._UserRamp);
                        this.SetAMDMatrix(this._UserMatrix);
                    }
                    else
                    {
                        this.SetDeviceGammaRamp(RAMP.GetDefaultRamp());
                        // Identity values are pushed here, but _UserRamp and _UserMatrix stay as
                        // they are so that re-enabling can restore them.
                        this.SetAMDMatrix(new MatrixCMS());
                    }

                    this._UserCMSEnabled = value;

                }
            }
        }

        public RAMP UserGammaRamp { get { return _UserRamp; } }

        public MatrixCMS UserMatrix { get { return _UserMatrix; } }

        public bool SetUserGammaRamp(RAMP userRamp, bool SaveToDB)
        {
            //Ignore saves to monitors with readonly profiles
            if (_Monitor.CurrentProfile.IsReadonly)
            {
                // For a readonly profile, the profile's own ramp is reapplied and the requested
                // ramp is dropped.
                this.SetDeviceGammaRamp(this._Monitor.CurrentProfile.LUT_Ramp);
                return false;
            }

            var defaultRamp = RAMP.GetDefaultRamp();

            defaultRamp = userRamp;

            // The ramp is written first, even when CMS is disabled, and the result of this write
            // decides whether it is stored. If CMS is off, the hardware is then reset to default
            // right away, but the new user ramp is still kept for later.
            var bRetVal = SetDeviceGammaRamp(defaultRamp);

            if (!UserCMSEnabled)
            {
                SetDeviceGammaRamp(RAMP.GetDefaultRamp());
            }

            if (bRetVal)
            {
                // On failure the previous user ramp stays stored and nothing is saved or
                // signalled.
                _UserRamp = defaultRamp;

                if (SaveToDB)
                {
                    _Monitor.CurrentProfile.SaveRamp();
                }

                OnLutChanged();
            }

            return bRetVal;
        }

        public bool SetUserMatrix(MatrixCMS matrix, bool SaveToDB)
        {
            //Ignore saves to monitors with readonly profiles
            if (_Monitor.CurrentProfile.IsReadonly)
            {
                // As with ramps, a readonly profile makes the profile's matrix be reapplied
                // instead of the requested one.
                SetAMDMatrix(_Monitor.CurrentProfile.Matrix);
                return false;
            }

            var bRetVal = SetAMDMatrix(matrix);
            if (!UserCMSEnabled)
            {
                SetAMDMatrix(new MatrixCMS());
            }

            if (bRetVal)
            {
                // A new MatrixCMS is built from the incoming matrix's values, so the stored user
                // matrix is a separate object from the argument.
                _UserMatrix = new MatrixCMS(matrix.Matrix);

                if (SaveToDB)
                {
                    _Monitor.CurrentProfile.SaveMatrix();
                }

                OnLutChanged();
            }

            return bRetVal;
        }

        #endregion

        #region AMD-Relevant Learness

        private bool SetDeviceGammaRamp(RAMP val)
        {
            var adlRamp = new ADLRegammaEx();

            string output;
            bool isCorrected;

            var readRamp = RampToADLRamp(val, out output, out isCorrected);

            var changeRamp = false;
            // Only one channel ends up holding the curve. A ramp with an offset goes through the
            // Windows GDI ramp while the AMD regamma is reset to default. Otherwise the Windows
            // ramp is reset and the AMD regamma carries the curve.
            if (!CompareADLRamps(adlRamp, readRamp))
            {
                if (val.HasOffset())
                {
                    readRamp = RampToADLRamp(RAMP.GetDefaultRamp(), out output, out isCorrected);
                    // The result of this reset is not checked; only the Windows write decides
                    // changeRamp.
                    ADL.ADL_Display_RegammaR1_Set(iAdapterIndex, iDisplayIndex, ref readRamp);

                    changeRamp = SetWindowsRamp(val);
                }
                else
                {
                    SetWindowsRamp(RAMP.GetDefaultRamp());
                    // ADL reports success as 0.
                    changeRamp = (ADL.ADL_Display_RegammaR1_Set(iAdapterIndex, iDisplayIndex, ref readRamp) == 0);
                }
            }

            if (changeRamp)
            {
                OnLutChanged();
            }

            // Waits 75 ms after every ramp write, successful or not. SetAMDMatrix waits as well,
            // so a full toggle of UserCMSEnabled blocks for at least 150 ms.
            System.Threading.Thread.Sleep(75);

            return changeRamp;
        }

        private bool SetWindowsRamp(RAMP val)
        {
            bool ret_value = false;

            //Perform the ramp set
            RAMP cur_ramp = val;
            // A device context is opened on the monitor's OS device name and released before
            // returning. When the ramp already matches, the result is just the success of the
            // read.
            var hdc = CMS_Win.CreateDC("DISPLAY", _Monitor.OsName, null, IntPtr.Zero);
            RAMP ramp = RAMP.GetDefaultRamp();
            ret_value = CMS_Win.GetDeviceGammaRamp(hdc, ref ramp);
            // The OS ramp is written only when it differs. The result then reflects both the write
            // and the read-back.
            if (ret_value && ramp != cur_ramp)
            {
                ret_value = CMS_Win.SetDeviceGammaRamp(hdc, ref cur_ramp);
                ret_value = CMS_Win.GetDeviceGammaRamp(hdc, ref ramp) && ret_value;
            }
            CMS_Win.DeleteDC(hdc);

            return ret_value;
        }

        private bool SetAMDMatrix(MatrixCMS matrix)
        {
            if (!this.SupportsMatrix)
            {
                return false;
            }

            var refGamut = new ADLGamutReference();
            // Applies the custom gamut to the global gamut reference.
            refGamut.GamutRef = ADL_Gamut_Type.ADL_GAMUT_REFERENCE_GLOBAL;

            var data = new ADLGamutData();
            // Both custom flags are set, so the custom primaries and white point filled in below
            // take effect alongside the predefined QE_sRGB / 6500K fields.
            data.Feature = (int)(ADL_Gamut_Data_Validity.ADL_GAMUT_DATA_CUSTOM_GAMUT | ADL_Gamut_Data_Validity.ADL_GAMUT_DATA_CUSTOM_WHITEPOINT);
            data.PredefinedGamut = ADL_Gamut.ADL_GAMUT_QE_sRGB;
            data.PredefinedWhitePoint = ADL_White_Point.ADL_WHITEPOINT_6500K;

            SetMatrixTo_xy(matrix, ref data);

            var retVal = ADL.ADL_Display_Gamut_Set(iAdapterIndex, iDisplayIndex, refGamut, ref data);
            if (retVal != 0)
            {
                // The failure is only logged. The caller sees it as a false return.
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.None, string.Format("Could not write data\ngamut: {0}\nwhite:{1}", data.CustomGamut, data.CustomWhitePoint));
            }

            System.Threading.Thread.Sleep(75);

            return retVal == 0;
        }
 

        private void SetMatrixTo_xy(MatrixCMS matrix, ref ADLGamutData data)
        {
            // Each matrix row is read as a linear RGB triple in the source gamut and turned into
            // the xy chromaticity of that primary. An identity matrix therefore gives the source
            // gamut's own primaries.
            var red = new XnYnZn_xy(sourceGamut.GetXYZ(new LinearRGB(matrix.Matrix[0, 0], matrix.Matrix[0, 1], matrix.Matrix[0, 2])));
            var green = new XnYnZn_xy(sourceGamut.GetXYZ(new LinearRGB(matrix.Matrix[1, 0], matrix.Matrix[1, 1], matrix.Matrix[1, 2])));
            var blue = new XnYnZn_xy(sourceGamut.GetXYZ(new LinearRGB(matrix.Matrix[2, 0], matrix.Matrix[2, 1], matrix.Matrix[2, 2])));
            // The white point always comes from RGB (1,1,1) of the source gamut, so it does not
            // depend on the matrix.
            var white = new XnYnZn_xy(sourceGamut.GetXYZ(new LinearRGB(1, 1, 1)));

            data.CustomGamut.Red = GetADLPoint(red);
            data.CustomGamut.Green = GetADLPoint(green);
            data.CustomGamut.Blue = GetADLPoint(blue);
            data.CustomWhitePoint = GetADLPoint(white);
            data.Feature |= (int) (ADL_Gamut_Data_Validity.ADL_GAMUT_DATA_CUSTOM_GAMUT |
                                   ADL_Gamut_Data_Validity.ADL_GAMUT_DATA_CUSTOM_WHITEPOINT);
        }

        private ADLPoint GetADLPoint(IxyYn point)
        {
            // Chromaticities are sent in units of 1/10000. For example, x = 0.3127 becomes 3127
            // and y = 0.32904 rounds to 3290.
            var x = (int) Math.Round(point.x*10000);
            var y = (int) Math.Round(point.y*10000);

            return new ADLPoint {X = x, Y = y};
        }

        private bool CompareADLRamps(ADLRegammaEx lh, ADLRegammaEx rh)
        {
            // Ramps count as equal only when both carry the R1-valid feature and every entry
            // matches. The loop runs over lh's length, so rh must be at least as long.
            if (lh.Feature == rh.Feature && lh.Feature == (int) ADL_Opaque_Regamma_Validity.ADL_OPAQUE_REGAMMA_DATA_R1_VALID)
            {
                for (int i = 0; i < lh.gamma.gamma.Length; i++)
                {
                    if (lh.gamma.gamma[i] != rh.gamma.gamma[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        private ADLRegammaEx RampToADLRamp(RAMP rampData, out string output, out bool corrected)
        {
            var xVals = new List<double>();
            var rVals = new List<double>();
            var gVals = new List<double>();
            var bVals = new List<double>();

            corrected = false;

            for (int i = 0; i < rampData.Red.Length; i++)
            {
                // Sample positions are spread evenly over [0,1]. With 256 entries, i = 255 gives
                // 1.0. The red channel's length sets the positions for all three channels.
                var xVal = i/(double) (rampData.Red.Length - 1);
                xVals.Add(xVal);

                var rVal = rampData.Red[i]/65535.0;
                var gVal = rampData.Green[i]/65535.0;
                var bVal = rampData.Blue[i]/65535.0;

                rVals.Add(rVal);
                gVals.Add(gVal);
                bVals.Add(bVal);
            }

            // An Akima spline per channel lets the ramp be sampled at positions that fall between
            // its entries.
            var akimaR = CubicSpline.InterpolateAkima(xVals, rVals);
            var akimaG = CubicSpline.InterpolateAkima(xVals, gVals);
            var akimaB = CubicSpline.InterpolateAkima(xVals, bVals);

            var retVal = new ADLRegammaEx()
            {
                Feature = (int) ADL_Opaque_Regamma_Validity.ADL_OPAQUE_REGAMMA_DATA_R1_VALID,
            };
            // The channels are packed as 256 red entries, then 256 green at offset 256, then 256
            // blue at offset 512.
            retVal.gamma.gamma = new ushort[3 * 256];

            var xOut = "";
            var rOut = "";
            var gOut = "";
            var bOut = "";

            for (int i = 0; i < 256; i++)
            {
                // Each output entry samples the spline at the sRGB-encoded position of i/255, not
                // at i/255 itself.
                var encVal = sRGB_Gamma.sRGB_Encode(i/255.0);

                xOut += i + " ";
                rOut += akimaR.Interpolate(encVal) + " ";
                gOut += akimaG.Interpolate(encVal) + " ";
                bOut += akimaB.Interpolate(encVal) + " ";

                retVal.gamma.gamma[i] = leagalizeVal(akimaR.Interpolate(encVal));
                retVal.gamma.gamma[i + 256] = leagalizeVal(akimaG.Interpolate(encVal));
                retVal.gamma.gamma[i + 256 + 256] = leagalizeVal(akimaB.Interpolate(encVal));
            }

            // output holds the sampled values as three space-separated lines in red, green, blue
            // order. corrected is always false on return.
            output = rOut + "\n" + gOut + "\n" + bOut;

            return retVal;
        }

        private ushort leagalizeVal(double val)
        {
            // The value is clamped to [0,1] and scaled to 16 bits with truncation. For example,
            // 0.5 becomes 32767, 1.2 becomes 65535, and -0.1 becomes 0.
            return (ushort) (Math.Max(0, Math.Min(val, 1))*65535);
        }
        #endregion

        #region EventHandlers
        private void OnLutChanged()
        {
            if (LutChanged != null)
            {
                LutChanged(this, new EventArgs());
            }
        }
        #endregion


        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String propertyName)
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
