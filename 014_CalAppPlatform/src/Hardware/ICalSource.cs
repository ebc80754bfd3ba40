using System;
using System.ComponentModel;

namespace CalAppPlatform
{
    /// <summary>
    /// A pattern source (generator) as the engine drives it.
    /// </summary>
    public interface ICalSource : IDisposable, INotifyPropertyChanged
    {
        bool IsLocal { get; }
        bool IsLicensed { get; }
        string Version { get; }
        bool CommandV4(string command, int level, bool isTenBit);
        bool ANSI_Command(int cols, int rows, bool isInverse);
        bool CommandRGB(int redLevel, int greenLevel, int blueLevel, bool isTenBit, int windowSize);
        string Name { get; }
        int Error { get; }
        int Bits { get; }
        bool IsRGB { get; }
        bool IsPercent { get; }
        bool IsFullscreen { get; }
        bool IsIR { get; }
        bool IsDVD { get; }
        bool IsConnected { get; }
        bool IsAutomated { get; }
        bool IsEXE { get; }
        bool IsSerial { get; }
        bool IsSocket { get; }
        bool IsMessage { get; }
        string Message { get; }
        void SetDelay(double delay);
        void SetRange(bool isVideo);
        void EnableFullScreen(bool mode);
        bool ReSync();
        bool SetDVDPlayer(int playerID);
        bool SetControlValue(string key, double value);
        bool SetControlString(string key, string value, bool updateNow);
        double GetControlValue(string key);
        string GetControlString(string key);
        string GetControlList(string key);
        string GetEdid();
        int SourceID { get; }
        bool SetColorspace(string bytesAsString, string name);
    }
}
