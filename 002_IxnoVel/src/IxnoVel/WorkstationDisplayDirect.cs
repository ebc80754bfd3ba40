using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CalAppPlatform;
using ClientPlatform;

namespace IxnoVel
{
    /// <summary>
    /// Provides communication with a raw display
    /// </summary>
    class WorkstationDisplayDirect : ICalDisplay, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// IsConnected and IsLicensed compare this against 38. No other value makes either of them
        /// true.
        /// </summary>
        private int DisplayTypeID;

        private LutManager _LutManager;

        private ClientBootstrapper ClientBootstrapper;

        private IDisplayInitObject DisplayInit;

        private MatrixCMS _CMSData = new MatrixCMS();

        private bool _MatrixPending;

        private DisplayControl_XML[] Controls;

        public ushort[] ActiveGrayscaleIndexes;

        /// <summary>
        /// The default mask string is built from 256 set bits.
        /// </summary>
        public string _GrayscaleBitmask = AppUtility.BitArrayToString(new BitArray(256, true));

        int _LastError;

        /// <summary>
        /// The constructor only stores its arguments and sends no device command. The LUT is first
        /// read when MemoryID or GrayscaleBitmask is set.
        /// </summary>
        public WorkstationDisplayDirect(IDisplayInitObject displayInit, ClientBootstrapper clientBootstrapper)
        {
            // Range mode starts enabled. It changes how every LUT percentage is converted in both
            // directions.
            IsVideoRange = true;

            DisplayTypeID = displayInit.DisplayID;

            _LutManager = new LutManager(8, 16);
            ClientBootstrapper = clientBootstrapper;
            DisplayInit = displayInit;

            // Controls is captured once here. GetControlValue and SetControl search it by Key on
            // every call.
            Controls = displayInit.DisplayInfo.Controls;
        }

        public void ResetLUT()
        {
            // The LUT is rebuilt from the default ramp using the current active indexes and range
            // mode, then sent at once. Any unsent point edits are discarded.
            _LutManager.Initialize(ActiveGrayscaleIndexes, RAMP.GetDefaultRamp(), IsVideoRange);
            UpdateLUT();
        }

        public void ReadInLUT()
        {
            ClientCommandAdapter command = new ClientCommandAdapter(Commands.GetCurrentRamp);

            ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

            // WaitOne with no timeout blocks this thread until the queue signals the command.
            // Every device call in this class waits the same way.
            command.ProcessingHandle.WaitOne();

            // Due to the way that the hardware operates, using a video range ramp is more efficient, with the end result of the ramp being converted.  So only the device translators are aware of this fact.
            // Both the device LUT and the UI edit data are in video range, or not in video range.
            _LutManager.Initialize(ActiveGrayscaleIndexes, command.Ramp, IsVideoRange);
        }

        #region Control Connected Properties
        /// <summary>
        /// Gets the display’s name
        /// </summary>
        public string Name
        {
            get { return Localizer.LOC("Workstation Display"); }
        }

        /// <summary>
        /// Indicates whether the ICalDisplay implementation’s underlying device is connected and ready for use
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return DisplayTypeID == 38;
            }
        }

        /// <summary>
        /// Indicates whether the ICalDisplay implementation doesn’t require a license to work
        /// </summary>
        public bool IsLicensed
        {
            get
            {
                return DisplayTypeID == 38;
            }
        }

        /// <summary>
        /// Indicates whether the ICalDisplay implementation requires activation before it will work with Light software
        /// </summary>
        public bool RequiresActivation { get { return false; } }

        /// <summary>
        /// Gets or sets a value indicating whether the display is operating in video range color space mode
        /// </summary>
        public bool IsVideoRange { get; set; }

        /// <summary>
        /// Indicates whether the ICalDisplay implementation supports calibration mode
        /// </summary>
        public bool IsCalibrationModeDevice { get { return false; } }

        /// <summary>
        /// Gets or sets whether calibration mode is active
        /// </summary>
        public bool CalibrationMode { get; set; }

        /// <summary>
        /// Indicates whether the ICalDisplay implementation supports fast updates
        /// </summary>
        public bool IsFastUpdate { get { return true; } }

        /// <summary>
        /// Gets a list of the active data points
        /// </summary>
        public string[] ActiveDataPoints { get { return new string[0]; } }

        /// <summary>
        /// Gets a list of the active 3D cube data points
        /// </summary>
        public string[] ActiveCubeDataPoints { get { return new string[0]; } }

        /// <summary>
        /// Gets or sets the memory identifier
        /// </summary>
        public int MemoryID
        {
            get
            {
                // Only the Key of the returned monitor pair is used.
                ClientCommandAdapter command = new ClientCommandAdapter(Commands.GetActiveMonitorID);

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

                command.ProcessingHandle.WaitOne();

                return command.CurrentMonitorID.Key;
            }

            set
            {
                ClientCommandAdapter command = new ClientCommandAdapter(Commands.SetActiveMonitorID);

                command.PatternData.Add(PatternDataType.ActiveMonitorID, value);

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

                command.ProcessingHandle.WaitOne();

                // Read in the current LUT for the device
                ReadInLUT();
            }
        }

        /// <summary>
        /// Gets a comma delimited string containing all the active memories
        /// </summary>
        public string GetActiveMemories
        {
            get
            {
                ClientCommandAdapter command = new ClientCommandAdapter(Commands.GetMonitorList);

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

                command.ProcessingHandle.WaitOne();

                // Each key and value pair becomes two comma-separated items, so the result is
                // flat. For example, keys 1 and 2 with values A and B give "1,A,2,B", and a reader
                // must take the items two at a time. An empty list gives an empty string.
                return string.Join(",", command.MonitorList.Select(pair => pair.Key + "," + pair.Value));
            }
        }

        /// <summary>
        /// Gets the first status message, including firmware version numbers
        /// </summary>
        public string Status1 { get { return string.Empty; } }

        /// <summary>
        /// Gets the last reported error code when retrieving the first status message
        /// </summary>
        public int LastError { get { return _LastError; } }

        /// <summary>
        /// Gets the RGB grayscale control type
        /// </summary>
        public Grayscale_ControlType RGB { get { return Grayscale_ControlType.RGB; } }

        /// <summary>
        /// Gets the gamut control type
        /// </summary>
        public CMS_ControlPoints Gamut
        {
            get
            {
                ClientCommandAdapter command = new ClientCommandAdapter(Commands.GetDisplayCaps);

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

                command.ProcessingHandle.WaitOne();

                // If the device doesn't have a matrix block or cmission doesn't support PROPERTY_ENABLE, Gamut will be 3 point
                if ((bool)command.PatternData[PatternDataType.IsMatrixCMS])
                {
                    return CMS_ControlPoints.Nine;
                }

                return CMS_ControlPoints.Three;
            }
        }

        /// <summary>
        /// Gets the describes the measured luminosity values as reported by the display
        /// </summary>
        public string Luminance { get { return string.Empty; } }

        /// <summary>
        /// Gets the device's serial number
        /// </summary>
        public string SerialNumber { get { return string.Empty; } }
        #endregion

        #region Command Methods
        /// <summary>
        /// Validates that the ICalDisplay implementation is licensed to be used with this ICalDisplay communication library
        /// </summary>
        /// <returns>True if licensed</returns>
        public bool LicenseClient() { return true; }

        /// <summary>
        /// Resets all controls to a default state
        /// </summary>
        /// <returns>True on success and false on failure</returns>
        public bool ResetAll()
        {
            // Brightness is reset first, then the LUT, then the matrix, then the ICC profile. Each
            // step issues and waits on its own commands. True is returned whatever happens, and
            // SetControl's result inside ResetDDC is not consulted.
            ResetDDC();
            ResetLUT();
            ResetCMS();
            ResetICC();

            return true;
        }

        /// <summary>
        /// Resets the 1D lookup table to a default state
        /// </summary>
        /// <returns>True on success and false on failure</returns>
        public bool Reset1DLUT()
        {
            ResetLUT();
            return true;
        }

        /// <summary>
        /// Resets the 3D lookup table to a default state
        /// </summary>
        /// <returns>True on success and false on failure</returns>
        public bool Reset3DLUT() { return true; }

        /// <summary>
        /// Resets the linear color management system to a default state
        /// </summary>
        /// <returns>True on success and false on failure</returns>
        public bool ResetCMS()
        {
            // A fresh MatrixCMS is sent as the default. UpdateMatrix then overwrites _CMSData with
            // whatever the device reports back.
            _CMSData = new MatrixCMS();

            UpdateMatrix();


            return true;
        }

        /// <summary>
        /// Resets the Display Data Channel (DDC) values to a default state
        /// </summary>
        /// <returns>True on success and false on failure</returns>
        public bool ResetDDC()
        {
            // GetNativeDefault takes the brightness control code as a number; SetControl takes
            // the Key of the control that sends that code. If Controls has none, nothing is written.
            string brightnessCode = ((int)AdvancedControlType.Brightness).ToString();
            double defaultBrightness = GetNativeDefault(brightnessCode);

            var brightness = Controls.FirstOrDefault(item => item.Command == brightnessCode);
            if (brightness != null)
                SetControl(brightness.Key, defaultBrightness, false);

            return true;
        }

        /// <summary>
        /// Resets the International Color Consortium (ICC) profile to a default state
        /// </summary>
        /// <returns>True on success and false on failure</returns>
        public bool ResetICC()
        {
            ClientCommandAdapter readInCommand = new ClientCommandAdapter(Commands.GetMonitorList);

            ClientBootstrapper.CommandQueue.EnqueueSyncCommand(readInCommand);

            readInCommand.ProcessingHandle.WaitOne();


            ClientCommandAdapter command = new ClientCommandAdapter(Commands.SetICC);

            // The default profile is always built from the sRGB structure, never from the current
            // profile.
            command.PatternData[PatternDataType.ICC] = ICC_Creator.ICC_FromICC_Data(ICC_Creator.Get_sRGB_ICC_Struct());

            ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

            command.ProcessingHandle.WaitOne();

            return true;
        }

        /// <summary>
        /// Resets the warp and blend data to a default value
        /// </summary>
        /// <returns>True on success and false on failure</returns>
        public bool ResetWall() { return true; }

        /// <summary>
        /// Calibration files, colour space adjustment points and unity grayscale are not supported
        /// by the direct hardware.
        /// </summary>
        public bool CVT_File(string path) { return false; }
        public bool CGT_Post(string path) { return false; }
        public bool CGT_Lut(string path) { return false; }
        public bool CGT_PreMatrixPost(string path) { return false; }
        public bool CGT_ICC(string path) { return false; }
        public bool ResetPre1D() { return false; }
        public bool WriteGammaToPQ(uint sdrGamma, double exponent, double maxY, double minY) { return false; }
        public bool WriteGammaToHDR(uint sdrGamma, double exponent, double maxY, double minY, uint hdrGammaType, double hlgGamma) { return false; }
        public bool GetFirmware(out string fmVersion) { fmVersion = ""; return false; }
        public bool SetColorSpaceAdjustmentPointControl(int adjustmentPoint) { return false; }
        public bool UnityGrayscale(int gamma_formula, double gamma, double Rx, double Ry, double Gx, double Gy, double Bx, double By, double Wx, double Wy, double WY) { return false; }

        /// <summary>
        /// Commits all changes made to the device
        /// </summary>
        /// <returns>True if commit is successful</returns>
        public bool CommitUpdates()
        {
            // Update LUT here
            UpdateLUT();

            // UpdateLUT must run before UpdateDevice so the ramp being committed includes every
            // point set with doNow false. Matrix edits made with updateNow false and not yet
            // sent are sent here as well.
            if (_MatrixPending)
            {
                UpdateMatrix();
            }

            ClientCommandAdapter command = new ClientCommandAdapter(Commands.UpdateDevice);

            ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

            command.ProcessingHandle.WaitOne();

            return true;
        }

        /// <summary>
        /// Writes all modified committed parameters to the device’s persistent storage
        /// </summary>
        /// <returns>True if changes were successfully written to persistent storage</returns>
        public bool WriteToPersistentStorage() { return true; }
        #endregion

        #region GrayscaleBitmask
        public string GrayscaleBitmask
        {
            get { return _GrayscaleBitmask; }
            set
            {
                _GrayscaleBitmask = value;

                // ActiveGrayscaleIndexes is null until this setter runs. The initial value of
                // _GrayscaleBitmask is only a stored string and does not fill it.
                ActiveGrayscaleIndexes = AppUtility.StringToBitArray(value).GetActiveBitIndexesAsShorts();

                // Update the Luts for color change
                ReadInLUT();
            }
        }
        #endregion

        #region GrayscaleBitmask
        /// <summary>
        /// Configures the ICalDisplay device to the passed point count as optionally supported by the ICalDisplay device
        /// </summary>
        /// <param name="pointCount">The point count to configure the device to expect</param>
        /// <remarks>If the ICalDisplay device doesn't support configurable point count modes, this method should define the one standard point count mode</remarks>
        public void SetChannels(int pointCount) { }

        /// <summary>
        /// Retrieves the red value directly from the port at the selected index in the LUT
        /// </summary>
        /// <param name="bitLevel">The index position in the LUT to return the value from</param>
        /// <returns>The requested red value</returns>
        public double GetRed(int bitLevel)
        {
            // bitLevel is cast to ushort without a check, so 65536 reads index 0 and -1 reads
            // index 65535. The stored value is converted back to a percentage at 16 bits in the
            // current range mode.
            return (AppUtility.GetPercentActualFromBit((int)_LutManager.RedValues[(ushort)bitLevel], 16, IsVideoRange));
        }


        /// <summary>
        /// Retrieves the green value directly from the port at the selected index in the LUT
        /// </summary>
        /// <param name="bitLevel">The index position in the LUT to return the value from</param>
        /// <returns>The requested green value</returns>
        public double GetGreen(int bitLevel)
        {
            return (AppUtility.GetPercentActualFromBit((int)_LutManager.GreenValues[(ushort)bitLevel], 16, IsVideoRange));
        }

        /// <summary>
        /// Retrieves the blue value directly from the port at the selected index in the LUT
        /// </summary>
        /// <param name="bitLevel">The index position in the LUT to return the value from</param>
        /// <returns>The requested blue value</returns>
        public double GetBlue(int bitLevel)
        {
            return (AppUtility.GetPercentActualFromBit((int)_LutManager.BlueValues[(ushort)bitLevel], 16, IsVideoRange));
        }

        /// <summary>
        /// Retrieves the gamma value directly from the port at the selected index in the LUT
        /// </summary>
        /// <param name="bitLevel">The index position in the LUT to return the value from</param>
        /// <returns>The requested gamma value</returns>
        public double GetGamma(int bitLevel)
        {
            return 0;
        }

        /// <summary>
        /// Sets the red value directly to the port at the selected index in the LUT
        /// </summary>
        /// <param name="bitLevel">The index position in the LUT to set the red value at</param>
        /// <param name="value">The value to apply to the red point in the LUT</param>
        /// <param name="doNow">If true, the LUT point will be written immediately, otherwise it will wait until <see cref="CommitUpdates"/> is called to write</param>
        public void SetRed(int bitLevel, double value, bool doNow)
        {
            // The percentage is converted at 16 bits in the current range mode. The same
            // IsVideoRange setting must be used when reading back with GetRed, or the round trip
            // will not match.
            ushort actual = (ushort)AppUtility.GetBitFromPercent(value, 16, IsVideoRange);

            // An existing point is overwritten. A bitLevel not yet present is added rather than
            // rejected.
            if (_LutManager.RedValues.ContainsKey((ushort)bitLevel))
            {
                _LutManager.RedValues[(ushort)bitLevel] = actual;
            }
            else
            {
                _LutManager.RedValues.Add((ushort)bitLevel, actual);
            }

            // Just in case
            if (doNow)
            {
                UpdateLUT();
            }
        }

        /// <summary>
        /// Sets the green value directly to the port at the selected index in the LUT
        /// </summary>
        /// <param name="bitLevel">The index position in the LUT to set the green value at</param>
        /// <param name="value">The value to apply to the green point in the LUT</param>
        /// <param name="doNow">If true, the LUT point will be written immediately, otherwise it will wait until <see cref="CommitUpdates"/> is called to write</param>
        public void SetGreen(int bitLevel, double value, bool doNow)
        {
            ushort actual = (ushort)AppUtility.GetBitFromPercent(value, 16, IsVideoRange);

            if (_LutManager.GreenValues.ContainsKey((ushort)bitLevel))
            {
                _LutManager.GreenValues[(ushort)bitLevel] = actual;
            }
            else
            {
                _LutManager.GreenValues.Add((ushort)bitLevel, actual);
            }

            // Just in case
            if (doNow)
            {
                UpdateLUT();
            }
        }

        /// <summary>
        /// Sets the blue value directly to the port at the selected index in the LUT
        /// </summary>
        /// <param name="bitLevel">The index position in the LUT to set the blue value at</param>
        /// <param name="value">The value to apply to the blue point in the LUT</param>
        /// <param name="doNow">If true, the LUT point will be written immediately, otherwise it will wait until <see cref="CommitUpdates"/> is called to write</param>
        public void SetBlue(int bitLevel, double value, bool doNow)
        {
            ushort actual = (ushort)AppUtility.GetBitFromPercent(value, 16, IsVideoRange);

            if (_LutManager.BlueValues.ContainsKey((ushort)bitLevel))
            {
                _LutManager.BlueValues[(ushort)bitLevel] = actual;
            }
            else
            {
                _LutManager.BlueValues.Add((ushort)bitLevel, actual);
            }

            // Just in case
            if (doNow)
            {
                UpdateLUT();
            }
        }

        private void UpdateLUT()
        {
            // So create a ramp from the values and get it into the display driver
            IRamp ramp = _LutManager.GetRamp();

            ClientCommandAdapter command = new ClientCommandAdapter(Commands.UpdateLUT);

            command.PatternData.Add(PatternDataType.Ramp, ramp);

            ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

            command.ProcessingHandle.WaitOne();
        }

        private void UpdateMatrix()
        {
            // Each call sends all nine matrix entries, then reads the matrix back from the device.
            ClientCommandAdapter command = new ClientCommandAdapter(Commands.SetMatrixValues);

            command.PatternData[PatternDataType.MatrixCMS] = _CMSData;
            _MatrixPending = false;

            ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

            command.ProcessingHandle.WaitOne();

            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Unknown, "Writting Matrix");
            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Unknown, string.Format("{0}\t{1}\t{2}", _CMSData.Matrix[0, 0], _CMSData.Matrix[0, 1], _CMSData.Matrix[0, 2]));
            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Unknown, string.Format("{0}\t{1}\t{2}", _CMSData.Matrix[1, 0], _CMSData.Matrix[1, 1], _CMSData.Matrix[1, 2]));
            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Unknown, string.Format("{0}\t{1}\t{2}", _CMSData.Matrix[2, 0], _CMSData.Matrix[2, 1], _CMSData.Matrix[2, 2]));

            // Read in the new matrix values
            command = new ClientCommandAdapter(Commands.GetColorMatrix);

            ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

            command.ProcessingHandle.WaitOne();

            // The device's readback replaces the matrix just written, so RedRed through BlueBlue
            // report what the device holds afterwards rather than the values requested. The cast
            // throws if the returned entry is not a MatrixCMS.
            _CMSData = (MatrixCMS)command.PatternData[PatternDataType.MatrixCMS];
            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Unknown, "Writting Matrix");
            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Unknown, string.Format("{0}\t{1}\t{2}", _CMSData.Matrix[0, 0], _CMSData.Matrix[0, 1], _CMSData.Matrix[0, 2]));
            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Unknown, string.Format("{0}\t{1}\t{2}", _CMSData.Matrix[1, 0], _CMSData.Matrix[1, 1], _CMSData.Matrix[1, 2]));
            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Unknown, string.Format("{0}\t{1}\t{2}", _CMSData.Matrix[2, 0], _CMSData.Matrix[2, 1], _CMSData.Matrix[2, 2]));

        }

        /// <summary>
        /// Sets the gamma value directly to the port at the selected index in the LUT
        /// </summary>
        /// <param name="bitLevel">The index position in the LUT to set the gamma value at</param>
        /// <param name="value">The value to apply to the gamma point in the LUT</param>
        /// <param name="doNow">If true, the LUT point will be written immediately, otherwise it will wait until <see cref="CommitUpdates"/> is called to write</param>
        public void SetGamma(int bitLevel, double value, bool doNow) { }

        /// <summary>
        /// Sets the RGB values directly to the port at the selected index in the LUT
        /// </summary>
        /// <param name="bitLevel">The index position in the LUT to set the point at</param>
        /// <param name="redValue">The value to apply to the red point in the LUT</param>
        /// <param name="greenValue">The value to apply to the green point in the LUT</param>
        /// <param name="blueValue">The value to apply to the blue point in the LUT</param>
        /// <param name="doNow">If true, the LUT point will be written immediately, otherwise it will wait until <see cref="CommitUpdates"/> is called to write</param>
        public void SetRGB(int bitLevel, double redValue, double greenValue, double blueValue, bool doNow)
        {
            // Each channel is set without sending, so at most one ramp write happens for all three
            // channels.
            SetRed(bitLevel, redValue, false);
            SetGreen(bitLevel, greenValue, false);
            SetBlue(bitLevel, blueValue, false);

            // Just in case
            if (doNow)
            {
                UpdateLUT();
            }
        }
        #endregion

        #region ThreeD Control

        /// <summary>
        /// Sets the active 3D cube based on the passed index
        /// </summary>
        /// <param name="cubeIndex">The index of the cube to make active</param>
        public void SetLUTThreeD(int cubeIndex) { }

        /// <summary>
        /// Sets the active 3D cube based on the user selected data points, used to create new 3D LUT's
        /// </summary>
        /// <param name="datapointMask">The mask of which points will be active</param>
        public void SetThreeDPoints(string datapointMask) { }

        /// <summary>
        /// Sets the bit depth of the active 3D cube
        /// </summary>
        /// <param name="bitDepth">The bit depth to use</param>
        public void SetThreeDBitDepth(int bitDepth) { }

        /// <summary>
        /// Returns the current red value in the 3D LUT at the location indicated by red, green and blue index values
        /// </summary>
        /// <param name="redIndex">The red index of the desired value</param>
        /// <param name="greenIndex">The greenindex of the desired value</param>
        /// <param name="blueIndex">The blue index of the desired value</param>
        /// <returns>Returns the current red value at the selected index</returns>
        public double GetThreeDLutPointRed(ushort redIndex, ushort greenIndex, ushort blueIndex) { return 0; }

        /// <summary>
        /// Returns the current green value in the 3D LUT at the location indicated by red, green and blue index values
        /// </summary>
        /// <param name="redIndex">The red index of the desired value</param>
        /// <param name="greenIndex">The greenindex of the desired value</param>
        /// <param name="blueIndex">The blue index of the desired value</param>
        /// <returns>Returns the current green value at the selected index</returns>
        public double GetThreeDLutPointGreen(ushort redIndex, ushort greenIndex, ushort blueIndex) { return 0; }

        /// <summary>
        /// Returns the current blue value in the 3D LUT at the location indicated by red, green and blue index values
        /// </summary>
        /// <param name="redIndex">The red index of the desired value</param>
        /// <param name="greenIndex">The greenindex of the desired value</param>
        /// <param name="blueIndex">The blue index of the desired value</param>
        /// <returns>Returns the current blue value at the selected index</returns>
        public double GetThreeDLutPointBlue(ushort redIndex, ushort greenIndex, ushort blueIndex) { return 0; }

        /// <summary>
        /// Sets the target value in the 3D LUT at the location indicated by red, green and blue index values 
        /// </summary>
        /// <param name="redIndex">The red index of the desired value</param>
        /// <param name="greenIndex">The greenindex of the desired value</param>
        /// <param name="blueIndex">The blue index of the desired value</param>
        /// <param name="redValue">The red value to set at the selected index</param>
        /// <param name="greenValue">The green value to set at the selected index</param>
        /// <param name="blueValue">The blue value to set at the selected index</param>
        /// <returns>Returns the result of setting the point, if true the point was set successfully.  If false, retrieve the last error to get some detail on why.</returns>
        public bool SetThreeDLutPoint(ushort redIndex, ushort greenIndex, ushort blueIndex, double redValue, double greenValue, double blueValue) { return true; }

        /// <summary>
        /// Instructs the ICalDisplay device to save the active 3D LUT to local device memory.
        /// </summary>
        /// <returns>True if the 3D LUT is successfully saved to local device memory. If the return is false, see <see cref="LastError"/> to find the reason for the failure</returns>
        public bool WriteThreeDLut() { return true; }

        /// <summary>
        /// Instructs the ICalDisplay device to save the active 3D LUT to one or more 3D LUT file formats.
        /// </summary>
        /// <param name="path">The directory to save the file to</param>
        /// <param name="fileName">The name to give the file when it is saved</param>
        /// <param name="format">The format to save the 3D LUT file as.  Valid values are; 1 - Cal3D_2 and 6 - Adobe_3DLUT</param>
        /// <returns>True if the 3D LUT is successfully saved to a 3D LUT file format. If the return is false, see <see cref="LastError"/> to find the reason for the failure</returns>
        public bool SaveThreeDLut(string path, string fileName, int format) { return true; }

        /// <summary>
        /// Instructs the ICalDisplay device to retrieve the active 3D LUT from the device and present it via the ICalDisplay interface.
        /// </summary>
        /// <param name="directoryName">The directory to read from</param>
        /// <param name="fileName">The name of the file to read</param>
        /// <param name="format">The format type of the file to read.  Valid values are; 1 - Cal3D_2 and 6 - Adobe_3DLUT</param>
        /// <returns>True if the 3D LUT is successfully loaded to device memory. If the return is false, see <see cref="LastError"/> to find the reason for the failure</returns>
        public bool LoadThreeDLut(string directoryName, string fileName, int format) { return true; }
        #endregion

        #region Per Color Luminance Controls
        public bool SetRedLuminance(double value, bool updateNow) { return true; }
        public bool SetGreenLuminance(double value, bool updateNow) { return true; }
        public bool SetBlueLuminance(double value, bool updateNow) { return true; }
        public bool SetCyanLuminance(double value, bool updateNow) { return true; }
        public bool SetMagentaLuminance(double value, bool updateNow) { return true; }
        public bool SetYellowLuminance(double value, bool updateNow) { return true; }
        public bool SetWhiteLuminance(double value, bool updateNow) { return true; }
        public double RedLuminance { get { return 0.0; } }
        public double GreenLuminance { get { return 0.0; } }
        public double BlueLuminance { get { return 0.0; } }
        public double CyanLuminance { get { return 0.0; } }
        public double MagentaLuminance { get { return 0.0; } }
        public double YellowLuminance { get { return 0.0; } }
        public double WhiteLuminance { get { return 0.0; } }
        #endregion

        #region Per Color Hue Controls

        public bool SetRedHue(double value, bool updateNow) { return true; }
        public bool SetGreenHue(double value, bool updateNow) { return true; }
        public bool SetBlueHue(double value, bool updateNow) { return true; }
        public bool SetCyanHue(double value, bool updateNow) { return true; }
        public bool SetMagentaHue(double value, bool updateNow) { return true; }
        public bool SetYellowHue(double value, bool updateNow) { return true; }
        public bool SetWhiteHue(double value, bool updateNow) { return true; }
        public double RedHue { get { return 0.0; } }
        public double GreenHue { get { return 0.0; } }
        public double BlueHue { get { return 0.0; } }
        public double CyanHue { get { return 0.0; } }
        public double MagentaHue { get { return 0.0; } }
        public double YellowHue { get { return 0.0; } }
        public double WhiteHue { get { return 0.0; } }
        #endregion

        #region Per Color Saturation Controls
        public bool SetRedSaturation(double value, bool updateNow) { return true; }
        public bool SetGreenSaturation(double value, bool updateNow) { return true; }
        public bool SetBlueSaturation(double value, bool updateNow) { return true; }
        public bool SetCyanSaturation(double value, bool updateNow) { return true; }
        public bool SetMagentaSaturation(double value, bool updateNow) { return true; }
        public bool SetYellowSaturation(double value, bool updateNow) { return true; }
        public bool SetWhiteSaturation(double value, bool updateNow) { return true; }
        public double RedSaturation { get { return 0.0; } }
        public double GreenSaturation { get { return 0.0; } }
        public double BlueSaturation { get { return 0.0; } }
        public double CyanSaturation { get { return 0.0; } }
        public double MagentaSaturation { get { return 0.0; } }
        public double YellowSaturation { get { return 0.0; } }
        public double WhiteSaturation { get { return 0.0; } }
        #endregion

        #region Red Per Color Controls

        /// <summary>
        /// The matrix stores fractions and these getters expose percentages, so 0.95 is read as 95.
        /// Each getter's first color word picks the row and its second picks the column. Row 0 is
        /// read through RedRed, RedGreen and RedBlue, and that is the row SetRedRGB writes.
        /// </summary>
        public double RedRed { get { return _CMSData.Matrix[0, 0] * 100; } }
        public double GreenRed { get { return _CMSData.Matrix[1, 0] * 100; } }
        public double BlueRed { get { return _CMSData.Matrix[2, 0] * 100; } }

        #endregion

        #region Green Per Color Controls
        public double RedGreen { get { return _CMSData.Matrix[0, 1] * 100; } }
        public double GreenGreen { get { return _CMSData.Matrix[1, 1] * 100; } }
        public double BlueGreen { get { return _CMSData.Matrix[2, 1] * 100; } }
        #endregion

        #region Blue Per Color Controls
        public double RedBlue { get { return _CMSData.Matrix[0, 2] * 100; } }
        public double GreenBlue { get { return _CMSData.Matrix[1, 2] * 100; } }
        public double BlueBlue { get { return _CMSData.Matrix[2, 2] * 100; } }
        #endregion

        #region Cyan Per Color Controls
        public double CyanRed { get { return 0.0; } }
        public double CyanGreen { get { return 0.0; } }
        public double CyanBlue { get { return 0.0; } }
        #endregion

        #region Magenta Per Color Controls
        public double MagentaRed { get { return 0.0; } }
        public double MagentaGreen { get { return 0.0; } }
        public double MagentaBlue { get { return 0.0; } }
        #endregion

        #region Yellow Per Color Controls
        public double YellowRed { get { return 0.0; } }
        public double YellowGreen { get { return 0.0; } }
        public double YellowBlue { get { return 0.0; } }
        #endregion

        #region White Per Color Controls
        public double WhiteRed { get { return 0.0; } }
        public double WhiteGreen { get { return 0.0; } }
        public double WhiteBlue { get { return 0.0; } }
        #endregion

        #region Per Color RGB Controls
        public bool SetRedRGB(double red, double green, double blue, bool updateNow)
        {
            // The incoming percentages become fractions, so 100 becomes 1.0 and 50 becomes 0.5.
            // With updateNow false, the change stays in memory only.
            _CMSData.Matrix[0, 0] = red / 100.0;
            _CMSData.Matrix[0, 1] = green / 100.0;
            _CMSData.Matrix[0, 2] = blue / 100.0;
            _MatrixPending = true;

            if (updateNow)
            {
                UpdateMatrix();
            }

            return true;
        }
        public bool SetGreenRGB(double red, double green, double blue, bool updateNow)
        {
            _CMSData.Matrix[1, 0] = red / 100.0;
            _CMSData.Matrix[1, 1] = green / 100.0;
            _CMSData.Matrix[1, 2] = blue / 100.0;
            _MatrixPending = true;

            if (updateNow)
            {
                UpdateMatrix();
            }

            return true;
        }

        public bool SetBlueRGB(double red, double green, double blue, bool updateNow)
        {
            _CMSData.Matrix[2, 0] = red / 100.0;
            _CMSData.Matrix[2, 1] = green / 100.0;
            _CMSData.Matrix[2, 2] = blue / 100.0;
            _MatrixPending = true;

            if (updateNow)
            {
                UpdateMatrix();
            }

            return true;
        }

        public bool SetCyanRGB(double red, double green, double blue, bool updateNow) { return true; }
        public bool SetMagentaRGB(double red, double green, double blue, bool updateNow) { return true; }
        public bool SetYellowRGB(double red, double green, double blue, bool updateNow) { return true; }
        public bool SetWhiteRGB(double red, double green, double blue, bool updateNow) { return true; }
        #endregion

        #region Variable Input Support

        #region Data Access By Key

        public string Capability()
        {
            ClientCommandAdapter command = new ClientCommandAdapter(Commands.GetCaps);

            ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

            command.ProcessingHandle.WaitOne();

            return command.Caps;
        }

        /// <summary>
        /// Gets the control minimum value
        /// </summary>
        /// <param name="key">The property to be retrieved</param>
        /// <returns></returns>
        public double GetNativeMinimum(string key)
        {
            ushort command;
            // The key must parse as a number from 0 to 65535. Keys such as "Brightness", "-1" or
            // "70000" return 0 without querying the device. Each of the four GetNative queries
            // makes its own full GetControlValues round trip.
            if (UInt16.TryParse(key, out command))
            {
                ClientCommandAdapter cmd = new ClientCommandAdapter(Commands.GetControlValues);

                cmd.PatternData.Add(PatternDataType.Command, command);

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(cmd);

                cmd.ProcessingHandle.WaitOne();

                return cmd.CapMinVal;
            }

            return 0;
        }

        /// <summary>
        /// Gets the control maximum value
        /// </summary>
        /// <param name="key">The property to be retrieved</param>
        /// <returns></returns>
        public double GetNativeMaximum(string key)
        {
            ushort command;
            if (UInt16.TryParse(key, out command))
            {
                ClientCommandAdapter cmd = new ClientCommandAdapter(Commands.GetControlValues);

                cmd.PatternData.Add(PatternDataType.Command, command);

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(cmd);

                cmd.ProcessingHandle.WaitOne();

                return cmd.CapMaxVal;
            }

            return 0;
        }

        /// <summary>
        /// Gets the control increment value
        /// </summary>
        /// <param name="key">The property to be retrieved</param>
        /// <returns></returns>
        public double GetNativeIncrement(string key)
        {
            ushort command;
            if (UInt16.TryParse(key, out command))
            {
                ClientCommandAdapter cmd = new ClientCommandAdapter(Commands.GetControlValues);

                cmd.PatternData.Add(PatternDataType.Command, command);

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(cmd);

                cmd.ProcessingHandle.WaitOne();

                return cmd.CapIncVal;
            }

            return 0;
        }

        /// <summary>
        /// Gets the control default value
        /// </summary>
        /// <param name="key">The property to be retrieved</param>
        /// <returns></returns>
        public double GetNativeDefault(string key)
        {
            ushort command;
            if (UInt16.TryParse(key, out command))
            {
                ClientCommandAdapter cmd = new ClientCommandAdapter(Commands.GetControlValues);

                cmd.PatternData.Add(PatternDataType.Command, command);

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(cmd);

                cmd.ProcessingHandle.WaitOne();

                return cmd.CapDefaultVal;
            }

            return 0;
        }

        /// <summary>
        /// Returns the hardware's raw control values
        /// </summary>
        /// <param name="key">The property to be retrieved</param>
        /// <returns>-</returns>
        public double GetControlValue(string key)
        {
            var control = Controls.FirstOrDefault(item => item.Key == key);

            if (control != null)
            {
                ClientCommandAdapter cmd = new ClientCommandAdapter(Commands.GetControlValues);

                // ushort.Parse throws if the matched control's Command is not a number between 0
                // and 65535.
                cmd.PatternData.Add(PatternDataType.Command, ushort.Parse(control.Command));

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(cmd);

                cmd.ProcessingHandle.WaitOne();

                return cmd.CapVal;
            }

            return 0;
        }

        #endregion

        #region Data Access By String Key

        /// <summary>
        /// Gets the list of enumerated value options for options based controls
        /// </summary>
        /// <param name="key">The base property to be retrieved</param>
        /// <returns>Comma separated list of options</returns>
        /// <remarks>
        /// If the device doesn’t support this control, it returns an empty string
        /// </remarks>
        /// <example>If key is, "Input", and the device supports three controls, "Input(Key)", "Input(Port)" and "Input(Label)", then the device will return three comma separated items. "Key,Port,Label". </example>
        public string GetControlList(string key) { return ""; }

        /// <summary>
        /// Gets the supported string value for pass through controls
        /// </summary>
        /// <param name="key">The base property to be retrieved</param>
        /// <returns>Comma separated list of options</returns>
        /// <remarks>
        /// If the device doesn’t support this control, it returns an empty string
        /// </remarks>
        /// <example>If key is, "Input", and the device supports three controls, "Input(Key)", "Input(Port)" and "Input(Label)", then the device will return the strings for each of the three controls. "KeyValue,PortValue,LabelValue". </example>
        public string GetControlString(string key) { return "";  }

        public bool SetControl(string key, double value, bool updateNow)
        {
            // The key is matched against each control's Key, not parsed as a number. If no control
            // matches, nothing is sent and false is returned. FirstOrDefault throws if Controls is
            // null.
            var control = Controls.FirstOrDefault(item => item.Key == key);

            if (control != null)
            {
                ClientCommandAdapter cmd = new ClientCommandAdapter(Commands.SetControlValues);

                cmd.PatternData.Add(PatternDataType.Command, ushort.Parse(control.Command));
                // The cast truncates the value toward zero, so 42.9 is sent as 42. updateNow is
                // not consulted, and the value is always sent at once.
                cmd.PatternData.Add(PatternDataType.Value, (ushort)value);

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(cmd);

                cmd.ProcessingHandle.WaitOne();

                return true;
            }

            return false;
        }

        public bool SetControlString(string key, string value, bool updateNow) { return true; }

        #endregion
        #endregion

        #region ioBoard Extension
        public void SetICCBuffer(byte[] bytes, int ver)
        {
            try
            {
                ICC_Matrix_Data icc_data = new ICC_Matrix_Data(bytes);

                // Any version other than 2, including 0 or 3, is sent as V4.
                icc_data.Version = (ver == 2) ? (ICC_Version.V2) : (ICC_Version.V4);

                ClientCommandAdapter command = new ClientCommandAdapter(Commands.SetICC);

                command.PatternData.Add(PatternDataType.ICC, ICC_Creator.ICC_FromICC_Data(icc_data));

                ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);

                command.ProcessingHandle.WaitOne();
            }
            catch (Exception e)
            {
                // Exceptions from parsing or sending are logged and swallowed, and the caller
                // receives no failure signal.
                AppLogger.WriteExceptionMessage(e);
            }
        }

        public void SetGrayscaleMeasurements(string data)
        {

        }

        public void SetGamutMeasurements(string data)
        {

        }
        #endregion

        public void Dispose() { }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string GetArrayDimensions() { return "-1"; }

        public double[] GetArrayOrder() { return new double[0]; }
    }
}
