using System;
using System.ComponentModel;
using System.Collections.Generic;
using CALMANV5Lib;
using CalAppPlatform;
using System.Runtime.InteropServices;

namespace CalWinCOM
{
    /// <summary>
    /// Wrapper class for IColorLibrary as defined by CalMANv5Lib.tlb COM Type library
    /// </summary>
    public class CalColorLibCOM : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The supported gamma formulas as defined in CalMAN SDK documentation
        /// </summary>
        public static Dictionary<short, string> SupportedEOTF = new Dictionary<short, string>()
        {
            { 1, "PowerFunction" },
            { 9, "ST_2084_HDR" },
            { 11, "HLG" },
            { 12, "HLG" },
            { 8, "ITU_BT1886" },
            { 3, "sRGB" },
            { 99, "CustomGamma"}
        };

        
        /// <summary>
        /// This object owns the engine. It is created in the constructor and released only through
        /// Dispose or the finalizer.
        /// </summary>
        private ColorLibrary oColorLibrary;

        /// <summary>
        /// Constructs a <see cref="CalColorLibCOM"/> with default gamut and gamma
        /// </summary>
        public CalColorLibCOM()
        {
            try
            {
                //Initialize ColorLibrary
                this.oColorLibrary = new ColorLibraryClass();
                // Create runs before any setter, because the parameterised constructor chains here
                // through this().
                var ret = this.oColorLibrary.Create();
                // A Create result other than 1 is reported but not thrown, so construction still
                // finishes and the instance is returned.
                if (ret != 1)
                {
                    //Failed. report error
                    DllMessages.ReportError(this, -1, "");
                }
            }
            catch(Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                // A bare throw keeps the original stack trace after the exception has been logged.
                throw;
            }
        }
        /// <summary>
        /// Initializes a <see cref="CalColorLibCOM"/> with the given parameters
        /// </summary>
        /// <param name="Wxy_x">X Coordinate of the White Target</param>
        /// <param name="Wxy_y">Y Coordinate of the White Target</param>
        /// <param name="Red_x">X Coordinate of the Red Target</param>
        /// <param name="Red_y">Y Coordinate of the Red Target</param>
        /// <param name="Green_x">X Coordinate of the Green Target</param>
        /// <param name="Green_y">Y Coordinate of the Green Target</param>
        /// <param name="Blue_x">X Coordinate of the Blue Target</param>
        /// <param name="Blue_y">Y Coordinate of the Blue Target</param>
        /// <param name="GammaExp">Exponent of the Power Gamma formula</param>
        /// <param name="UseMeasuredWhite">If set, Measured White luminance will be used as target, overriding WhiteLevelTarget</param>
        /// <param name="WhiteLevelTarget">Specifies the luminance of the white to be used for calibration</param>
        /// <param name="UseMeasuredBlack">If set, Measured Black luminance will be used as target, overriding 0 or specified Black Target</param>
        /// <param name="BlackLevelTarget">Specifies the luminance of the black to be used for calibration</param>
        /// <param name="GammaFormula">Specifies the gamma formula to be used for calibration
        /// Supported Gamma formulas are given in <see cref="CalColorLibCOM.SupportedEOTF"/> Dictionary
        /// </param>
        /// <param name="MeterTypeID">Specifies the meter used to acquire the readings used for calibration
        /// as defined by <see cref="CalMeterInfoDll.MeterTypeID"/> enum
        /// </param>
        /// <param name="targetdesc">The target color gamut description to be used for calibration</param>
        public CalColorLibCOM(double Wxy_x,
                               double Wxy_y,
                               double Red_x,
                               double Red_y,
                               double Green_x,
                               double Green_y,
                               double Blue_x,
                               double Blue_y,
                               double GammaExp,
                               bool UseMeasuredWhite,
                               double WhiteLevelTarget,
                               bool UseMeasuredBlack,
                               double BlackLevelTarget,
                               short GammaFormula,
                               Int32 MeterTypeID,
                               string targetdesc) : this()
        {

            this.SetGamut(Wxy_x,
                          Wxy_y,
                          Red_x,
                          Red_y,
                          Green_x,
                          Green_y,
                          Blue_x,
                          Blue_y);
            // A formula missing from SupportedEOTF is not sent, and the engine keeps the gamma
            // type it already had.
            if(SupportedEOTF.ContainsKey(GammaFormula))
                this.SetGammaType(GammaFormula);
            // The exponent is sent only for formulas 1 and 12. For any other formula GammaExp is
            // ignored.
            if(GammaFormula == 1 || GammaFormula == 12)
                this.SetGammaExponent(GammaExp);
            // This constructor always asks for a bit depth of 8. Call SetBitDepth afterwards to
            // use a different depth.
            this.SetBitDepth(8);
            this.SetMeterID(MeterTypeID);
            // -1 asks the engine to use the measured white. For example, with UseMeasuredWhite
            // true and WhiteLevelTarget 100, the engine receives -1 and the 100 is never sent.
            var whiteLevel = UseMeasuredWhite ? -1d : WhiteLevelTarget;
            this.SetLuminance(whiteLevel);
            // The same -1 rule applies to black: UseMeasuredBlack overrides BlackLevelTarget.
            var blackLevel = UseMeasuredBlack ? -1d : BlackLevelTarget;
            this.SetBlackLevel(blackLevel);
            this.SetTargetDescription(targetdesc);
        }

        /// <summary>
        /// Method to access CVT from C# calling code. 
        /// </summary>
        /// <param name="mdff_in">Input mdff File path</param>
        /// <param name="mdff_out">Output XML mdff path</param>
        /// <returns>true on success, false on failure</returns>
        public bool ExecuteCVT(string mdff_in, string mdff_out)
        {
            // The engine reports success as 1. Any other return value becomes false.
            return this.oColorLibrary.ExecuteCVT(mdff_in, mdff_out, (short)0) == 1;
        }

        /// <summary>
        /// Method to access CGT from C# calling code
        /// </summary>
        /// <param name="mdff_in">Input XML mdff File path</param>
        /// <param name="mdff_out">Output XML mdff file path</param>
        /// <returns></returns>
        public bool ExecuteCGT(string mdff_in, string mdff_out)
        {
            return this.oColorLibrary.ExecuteCGT(mdff_in, mdff_out, (short)0) == 1;
        }
        /// <summary>
        /// Method to set the CGT command
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public bool SetCGTCommand(string s)
        {
            return this.oColorLibrary.SetCGTCommand(s) == 1;
        }
        /// <summary>
        /// Method to set target description. This must be among the targets supported by the CalMAN SDK being used
        /// </summary>
        /// <param name="s">Target Description, must be valid Target Gamut string</param>
        /// <returns></returns>
        public bool SetTargetDescription(string s)
        {
            return this.oColorLibrary.SetTargetDescription(s) == 1;
        }
        /// <summary>
        /// Method to generate an XML mdff from a csv colorset file
        /// </summary>
        /// <param name="csvpath">Path to input CSV colorset file</param>
        /// <param name="mdffpath">Path to output XML mdff file</param>
        /// <returns>true on success, false on failure</returns>
        public bool GenerateMDFF(string csvpath, string mdffpath)
        {
            return this.oColorLibrary.GenerateMDFF(csvpath, mdffpath) == 1;
        }
        
        /// <summary>
        /// Method to call CALMAN SDK method for generating a luminance PQ mdff from CMSColorSet
        /// </summary>
        /// <param name="colorset_csv">Path to CSV CMSColorSet file</param>
        /// <param name="output_mdff">Path to ouput XML mdff</param>
        /// <param name="gamut_mdff">Path to output XML mdff for measured color gamut</param>
        /// <returns></returns>
        public bool GenerateMDFF_PQ(string colorset_csv, string output_mdff, string gamut_mdff)
        {
            return this.oColorLibrary.GenerateMDFF_PQ(colorset_csv, output_mdff, gamut_mdff, (short)0) == 1;
        }

        /// <summary>
        /// Set flag to enable prevalidation before executing CVT
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public bool SetValidateMDFF(bool v)
        {
            // This returns true whatever the engine does, because the engine call gives back no
            // result here.
            this.oColorLibrary.SetValidateMDFF(v ? (short)1 : (short)0);
            return true;
        }
        /// <summary>
        /// Method to set gamut measured from meter.
        /// </summary>
        /// <param name="Wxy_x">X Coordinate of the White Point</param>
        /// <param name="Wxy_y">Y Coordinate of the White Point</param>
        /// <param name="Red_x">X Coordinate of the Red Primary</param>
        /// <param name="Red_y">Y Coordinate of the Red Primary</param>
        /// <param name="Green_x">X Coordinate of the Green Primary</param>
        /// <param name="Green_y">Y Coordinate of the Green Primary</param>
        /// <param name="Blue_x">X Coordinate of the Blue Primary</param>
        /// <param name="Blue_y">Y Coordinate of the Blue Primary</param>
        /// <returns></returns>
        public bool SetGamut(double Wxy_x,
                             double Wxy_y,
                             double Red_x,
                             double Red_y,
                             double Green_x,
                             double Green_y,
                             double Blue_x,
                             double Blue_y)
        {
            // Each chromaticity is passed as a two-element array in the order x, y.
            this.oColorLibrary.SetGamut(new double[] { Wxy_x, Wxy_y },
                                        new double[] { Red_x, Red_y },
                                        new double[] { Green_x, Green_y },
                                        new double[] { Blue_x, Blue_y });
            return true;
        }
        /// <summary>
        /// Method to set meter used to acquire measurements
        /// </summary>
        /// <param name="meterid">Meter Type ID. Should be valid Meter Type ID specified in <see cref="CalMeterInfoDll.MeterTypeID"> MeterTypeID</see> enum</param>
        /// <returns></returns>
        public bool SetMeterID(Int32 meterid)
        {
            // The cast is unchecked, so an ID outside the short range wraps around. For example,
            // 40000 becomes -25536.
            this.oColorLibrary.SetMeterID((short)meterid);
            return true;
        }


        /// <summary>
        /// Method to set target gamma Type. This must be among the gamma formulae supported by the CALMAN SDK
        /// </summary>
        /// <param name="g">The target gamma type. Should match valid Key in <see cref="CalWinCOM.CalColorLibCOM.SupportedEOTF"/> Dictionary</param>
        /// <returns></returns>
        public bool SetGammaType(short g)
        {
            this.oColorLibrary.SetGammaType(g);
            return true;
        }
        /// <summary>
        /// Method to set exponent of the power gamma formula
        /// </summary>
        /// <param name="exp">Gamma Exponent</param>
        /// <returns></returns>
        public bool SetGammaExponent(double exp)
        {
            this.oColorLibrary.SetGammaExponent(exp);
            return true;
        }
        /// <summary>
        /// Method to set the bit depth of the output mdff panel.
        /// </summary>
        /// <param name="d">The bit depth</param>
        /// <returns></returns>
        public bool SetBitDepth(int d)
        {
            // The same unchecked narrowing to short applies to the bit depth.
            this.oColorLibrary.SetBitDepth((short)d);
            return true;
        }
        /// <summary>
        /// Method to set the desired wite luminance target. Set to -1 to use measured white peak luminance.
        /// </summary>
        /// <param name="l">Desired white luminance</param>
        /// <returns></returns>
        public bool SetLuminance(double l)
        {
            this.oColorLibrary.SetLuminance(l);
            return true;
        }

        /// <summary>
        /// Method to set flag to adjust black after calibration on panel
        /// </summary>
        /// <param name="v">Flag</param>
        /// <returns></returns>
        public bool SetAdjustBlack(int v)
        {
            // Only the low 16 bits of v reach the engine.
            this.oColorLibrary.SetAdjustBlack((short)v);
            return true;
        }
        /// <summary>
        /// Method to set target black luminance. Set to -1 to use measured black luminance. 
        /// </summary>
        /// <param name="l">Desired black luminance</param>
        /// <returns></returns>
        public bool SetBlackLevel(double l)
        {
            this.oColorLibrary.SetBlackLevel(l);
            return true;
        }
        /// <summary>
        /// Method to set desired range of mdff data values
        /// </summary>
        /// <param name="v">Data range, use 0 for full range, 1 for SMPTE range</param>
        /// <returns></returns>
        public bool SetMDFFDataRange(short v)
        {
            this.oColorLibrary.SetMDFFDataRange(v);
            return true;
        }
        /// <summary>
        /// Method to set flag to skip Luminance clipping for PQ gamma during calibration operations
        /// </summary>
        /// <param name="v">Flag</param>
        /// <returns></returns>
        public bool SetSkipPQClipping(bool v)
        {
            // The engine takes flags as short, so true maps to 1 and false maps to 0.
            this.oColorLibrary.SetSkipPQClipping(v ? (short)1 : (short)0);
            return true;
        }
        /// <summary>
        /// Method to set flag to use Peak Luminance measurement of color during calibration, instead of white
        /// </summary>
        /// <param name="v">Flag</param>
        /// <returns></returns>
        public bool SetSkipPeakRGB(bool v)
        {
            this.oColorLibrary.SetSkipPeakPRGB(v ? (short)1 : (short)0);
            return true;
        }

        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Method to raise the property changed event
        /// </summary>
        /// <param name="propertyName">string name of the property</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool disposedValue;

        //Dispose Pattern to destroy on exit
        protected virtual void Dispose(bool disposing)
        {
            // This guard makes Destroy and the release run at most once, so a second Dispose call,
            // or the finalizer after one, does nothing.
            if (!disposedValue)
            {
                // Errors are swallowed so that neither Dispose nor the finalizer ever throws.
                try
                {
                    this.oColorLibrary.Destroy();
                    // ReleaseComObject drops this wrapper's reference to the engine, so the engine
                    // must not be used through oColorLibrary after this point.
                    Marshal.ReleaseComObject(this.oColorLibrary);
                }
                catch { }
            }

            // This flag is set even when Destroy or the release threw, so a failed release is
            // never retried.
            disposedValue = true;
        }

        /// <summary>
        /// Public Dispose method 
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            // Once Dispose has run, the finalizer is skipped, so its work is not repeated on the
            // finalizer thread.
            GC.SuppressFinalize(this);
        }

        ~CalColorLibCOM()
        {
            // The disposing flag is not read, so the finalizer path calls Destroy and releases the
            // engine exactly as an explicit Dispose does.
            Dispose(disposing: false);
        }
    }
}
