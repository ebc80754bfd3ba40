/*
 * Wraps a COM `Source` (pattern generator) behind `ICalSource`. The constructor creates, loads,
 * starts and licenses it from an `ISourceHardwareInit`, and the remaining members forward to it.
 * Every use of `oSource`, including construction and teardown, happens inside `lock (lockObject)`,
 * so concurrent callers are serialized onto the one COM object. COM results of 1 become true, and
 * bools go out as 1 or 0. `IsIR` and `IsDVD` are read once and cached, and `IsFullscreen` mirrors
 * the last successful `EnableFullScreen`.
 */
using System;
using CALMANV5Lib;
using System.ComponentModel;
using CalAppPlatform;

namespace CalWinCOM
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class CalSourceCOM : ICalSource
    {
        /// <summary>
        /// Kept so that `Dispose` can name the hardware ID when release fails.
        /// </summary>
        private ISourceHardwareInit SourceInit;
        private Source oSource;
        /// <summary>
        /// Null means the flag has not been read from COM yet; the first read fills it.
        /// </summary>
        private bool? _IsIR;
        private bool? _IsDVD;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set once in the constructor: true only for a socket connection that is not an EXE
        /// source.
        /// </summary>
        public Boolean IsLocal { get; private set; }

        public Boolean IsLicensed { get; private set; }

        /// <summary>
        /// Field initializers run before the constructor body, so this lock object already exists
        /// when the constructor locks on it.
        /// </summary>
        private object lockObject = new object();


        public CalSourceCOM(ISourceHardwareInit sourceInit)
        {
            lock (lockObject)
            {
                SourceInit = sourceInit;
                oSource = new SourceClass();
                // If Create does not return 1, nothing else is attempted and `IsLicensed` stays
                // false.
                if (oSource.Create(sourceInit.HadwareID) == 1)
                {
                    // Picks the connect string by priority: `Dll` for EXE sources, otherwise `IP`
                    // for socket sources, otherwise `Path`. For example, EXE false and Socket true
                    // selects `IP`.
                    var connectString = (sourceInit.EXE) ? sourceInit.Dll :
                                        (sourceInit.Socket) ? sourceInit.IP :
                                        sourceInit.Path;

                    IsLocal = !sourceInit.EXE && sourceInit.Socket;

                    if (oSource.Load(connectString) == 1)
                    {
                        // Stays 0 for non-serial sources. For serial sources it holds the port,
                        // and addressable ones add `CommGroup` shifted left 24 bits and `CommID`
                        // shifted left 16. For example, port 3, group 2 and ID 5 give 3 + 33554432
                        // + 327680 = 33882115.
                        Int32 commCode = 0;
                        if (sourceInit.COMM)
                        {
                            commCode = sourceInit.CommPort;
                            if (sourceInit.Addressable)
                            {
                                commCode += sourceInit.CommGroup << 24;
                                commCode += sourceInit.CommID << 16;
                            }
                        }

                        // If Startup fails, the loaded driver is unloaded and `IsLicensed` stays
                        // false.
                        if (oSource.Startup(commCode) == 1)
                        {
                            // The license call must return 1 for the source to count as licensed.
                            if (oSource.License("U3") == 1)
                            {
                                IsLicensed = true;
                            }
                        }
                        else
                        {
                            oSource.Unload();
                        }
                    }
                }
            }
        }


        public string Version
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.Version;
                }
            }
        }

        public bool CommandV4(string command, Int32 level, bool isTenBit)
        {
            lock (lockObject)
            {
                // `isTenBit` goes to COM as a 1/0 short alongside the command and level.
                return oSource.CommandV4(command, level, (short)(isTenBit == true ? 1 : 0)) == 1;
            }
        }

        public bool ANSI_Command(Int32 cols, Int32 rows, bool isInverse)
        {
            lock (lockObject)
            {
                // The COM call takes rows before columns, the reverse of this method's parameter
                // order; the inverse flag is passed as an int rather than a short.
                return oSource.CommandANSI("ANSI", (Int16)rows, (Int16)cols, isInverse == true ? 1 : 0) == 1;
            }
        }

        public bool CommandRGB(int redLevel, int greenLevel, int blueLevel, bool isTenBit, int windowSize)
        {
            lock (lockObject)
            {
                return oSource.CommandRGB(redLevel, greenLevel, blueLevel, (short)(isTenBit == true ? 1 : 0), windowSize) == 1;
            }
        }

        public string Name
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.Name;
                }
            }
        }

        public int Error
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.Error;
                }
            }
        }

        public Int32 Bits
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.Bits;
                }
            }
        }

        public bool IsRGB
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.IsRGB == 1;
                }
            }
        }

        public bool IsPercent
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.IsPercent == 1;
                }
            }
        }

        /// <summary>
        /// Starts false and changes only when `EnableFullScreen` succeeds.
        /// </summary>
        public bool IsFullscreen { get; private set; }

        public bool IsIR
        {
            get
            {
                lock (lockObject)
                {
                    // Reads COM on first access only; later calls return the cached value for the
                    // life of this wrapper.
                    if (_IsIR == null)
	{
                        _IsIR = oSource.IsIR == 1;
	}
                    return (bool)_IsIR;
                }
            }
        }

 public bool IsDVD
        {
            get
            {
                lock (lockObject)
                {
                    // Same read-once caching as `IsIR`.
                    if (_IsDVD == null)
	{
                        _IsDVD = oSource.IsDVD == 1;
	}
                    return (bool)_IsDVD;
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.IsConnected == 1;
                }
            }
        }

        public bool IsAutomated
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.IsAutomated != 0; //zero is not automated (but is connected)
                }
            }
        }

        public bool IsEXE
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.IsEXE == 1;
                }
            }
        }

        public bool IsSerial
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.IsSerial == 1;
                }
            }
        }

        public bool IsSocket
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.IsSocket == 1;
                }
            }
        }

        public bool IsMessage
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.IsMessage == 1;
                }
            }
        }

        public string Message 
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.Message;
                }
            }
        
        }

        public string Patterns
        {
            get
            {
                lock (lockObject)
                {
                    return oSource.Patterns;
                }
            }
        }

#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Explicit `ICalSource` implementation used by interface callers; the private method below
        /// forwards the same call.
        /// </summary>
        bool ICalSource.SetColorspace(string bytesAsString, string name)
        {
            lock (lockObject)
            {
                return 1 == oSource.SetColorspace(bytesAsString, name);
            }
        }

        private bool SetColorspace(string bytesAsString, string name)
        {
            lock (lockObject)
            {
                return oSource.SetColorspace(bytesAsString, name) == 1;
            }
        }



        public void SetDelay(double delay)
        {
            lock (lockObject)
            {
                oSource.SetDelay(delay);
            }

        }

        public void SetRange(bool isVideo)
        {
            lock (lockObject)
            {
                oSource.SetRange(isVideo == true ? (short)1 : (short)0);
            }
        }

        public void EnableFullScreen(Boolean mode)
        {
            lock (lockObject)
            {
                if (oSource.EnableFullScreen((short)(mode == true ? 1 : 0)) == 1)
                {
                    // The flag is updated only on success, so a failed switch leaves the previous
                    // state in place.
                    IsFullscreen = mode;
                }
            }
        }

        public Boolean ReSync()
        {
            lock (lockObject)
            {
                return oSource.ReSync() == 1;
            }
        }

        public Boolean SetDVDPlayer(Int32 playerID)
        {
            lock (lockObject)
            {
                // Selects a DVD player by ID and succeeds only when `DVD` returns 1.
                return 1 == oSource.DVD(playerID);
            }

        }

        public bool SetControl(string key, double value)
        {
            lock (lockObject)
            {
                return oSource.SetControl(key, value) == 1;
            }
        }

        /// <summary>
        /// Identical to `SetControl`: both forward to the COM `SetControl`.
        /// </summary>
        public bool SetControlValue(string key, double value)
        {
            lock (lockObject)
            {
                return 1 == oSource.SetControl(key, value);
            }
        }

        public bool SetControlString(string key, string value, Boolean updateNow)
        {
            lock (lockObject)
            {
                // Only the key and value reach `SetString`.
                return 1 == oSource.SetString(key, value);
            }
        }

        public double GetControlValue(string key)
        {
            lock (lockObject)
            {
                // Uses the COM indexed getters; the control and list readers follow the same
                // pattern with a string key.
                return oSource.get_Control(key);

            }
        }

        public string GetControlString(string key)
        {
            lock (lockObject)
            {
                return oSource.get_String(key);
            }
        }

        public string GetControlList(string key)
        {
            lock (lockObject)
            {
                return oSource.get_ControlList(key);
            }
        }

        public string GetCapabilities()
        {
            lock (lockObject)
            {
                return oSource.GetCapabilities();
            }
        }

        public string GetEdid()
        {
            lock (lockObject)
            {
                return oSource.GetEdid();
            }
        }

        /// <summary>
        /// Raises `PropertyChanged` only when there are subscribers.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        #region IDispose

        private bool disposedValue;

        /// <summary>
        /// The `disposing` flag is ignored. Teardown mirrors construction in reverse under the
        /// lock. Any exception is logged with the hardware ID instead of propagating, which also
        /// keeps it out of the finalizer thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                try
                {
                    lock (lockObject)
                    {
                        if (oSource != null)
                        {
                            oSource.Shutdown();
                            oSource.Unload();
                            oSource.Destroy();
                            if (System.Runtime.InteropServices.Marshal.IsComObject(oSource)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oSource);
                            oSource = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.WriteExceptionMessage(new Exception("Could not release source ID: " + this.SourceInit.HadwareID.ToString(), ex));
                }
            }
            // Set even after a failed release, so teardown is never retried.
            disposedValue = true;
        }


        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Teardown has run, so finalization is skipped.
            GC.SuppressFinalize(this);
        }


        ~CalSourceCOM()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        #endregion Idispose



        public int SourceID
        {
            get
            {
                lock (lockObject)
                {
                    // Reads the COM object's `Source` property under the lock.
                    return oSource.Source;
                }
            }
        }
    }
}
