using System.ComponentModel;
using CalAppPlatform;

namespace IxnoVel
{
    /// <summary>
    /// The program's simulated pattern source: accepts every pattern command and keeps the last
    /// pattern it was asked to show. Built with notFound set, it stands for a source whose
    /// hardware ID is unknown and reports itself as not connected.
    /// </summary>
    public class CalSourceSim : ICalSource
    {
        private readonly ISourceHardwareInit sourceInit;
        private readonly bool notFound;

        public CalSourceSim(ISourceHardwareInit sourceInit) : this(sourceInit, false)
        {
        }

        public CalSourceSim(ISourceHardwareInit sourceInit, bool notFound)
        {
            this.sourceInit = sourceInit;
            this.notFound = notFound;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Last RGB levels shown (8- or 10-bit as sent).</summary>
        public int RedLevel { get; private set; }
        public int GreenLevel { get; private set; }
        public int BlueLevel { get; private set; }
        public int WindowSize { get; private set; }
        public bool IsTenBit { get; private set; }
        /// <summary>Last named pattern shown (CommandV4), or null after an RGB pattern.</summary>
        public string LastCommand { get; private set; }
        public double Delay { get; private set; }
        public bool IsVideo { get; private set; }

        public string Name { get { return notFound ? "Not Found" : "Simulated Pattern Source"; } }
        public int SourceID { get { return sourceInit.HadwareID; } }
        public string Version { get { return "1.0"; } }
        public bool IsLocal { get { return true; } }
        public bool IsLicensed { get { return true; } }
        public int Error { get { return 0; } }
        public int Bits { get { return IsTenBit ? 10 : 8; } }
        public bool IsRGB { get { return true; } }
        public bool IsPercent { get { return false; } }
        public bool IsFullscreen { get; private set; }
        public bool IsIR { get { return false; } }
        public bool IsDVD { get { return false; } }
        public bool IsConnected { get { return !notFound; } }
        public bool IsAutomated { get { return true; } }
        public bool IsEXE { get { return false; } }
        public bool IsSerial { get { return false; } }
        public bool IsSocket { get { return false; } }
        public bool IsMessage { get { return false; } }
        public string Message { get { return string.Empty; } }

        public bool CommandRGB(int redLevel, int greenLevel, int blueLevel, bool isTenBit, int windowSize)
        {
            RedLevel = redLevel;
            GreenLevel = greenLevel;
            BlueLevel = blueLevel;
            IsTenBit = isTenBit;
            WindowSize = windowSize;
            LastCommand = null;
            OnPropertyChanged("RedLevel");
            return true;
        }

        public bool CommandV4(string command, int level, bool isTenBit)
        {
            LastCommand = command;
            IsTenBit = isTenBit;
            OnPropertyChanged("LastCommand");
            return true;
        }

        public bool ANSI_Command(int cols, int rows, bool isInverse)
        {
            LastCommand = string.Format("ANSI {0}x{1}{2}", cols, rows, isInverse ? " inverse" : "");
            return true;
        }

        public void SetDelay(double delay) { Delay = delay; }
        public void SetRange(bool isVideo) { IsVideo = isVideo; }
        public void EnableFullScreen(bool mode) { IsFullscreen = mode; }
        public bool ReSync() { return true; }
        public bool SetDVDPlayer(int playerID) { return false; }
        public bool SetControlValue(string key, double value) { return false; }
        public bool SetControlString(string key, string value, bool updateNow) { return false; }
        public double GetControlValue(string key) { return 0; }
        public string GetControlString(string key) { return string.Empty; }
        public string GetControlList(string key) { return string.Empty; }
        public string GetEdid() { return string.Empty; }
        public bool SetColorspace(string bytesAsString, string name) { return true; }
        public void Dispose() { }

        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
