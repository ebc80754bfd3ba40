using System;

using ClientPlatform;
using CalAppPlatform;

namespace IxnoVel
{
  internal class WorkstationSourceDirect : CalAppPlatform.ICalSource
  {
    private ClientBootstrapper ClientBootstrapper;

    public WorkstationSourceDirect(ClientBootstrapper clientBootstrapper)
    {
      ClientBootstrapper = clientBootstrapper;
    }

    private int _Error;
    private bool _IsFullscreen;
    private bool _IsVideo;

    public string Name { get { return ""; } }
    public int SourceID { get { return 26; } }
    public string Version { get { return "1.0"; } }
    public bool IsLicensed { get { return true; } }
    public int Error { get { return _Error; } }
    public int Bits { get { return 8; } }
    public bool IsRGB { get { return true; } }
    public bool IsPercent { get { return false; } }
    public bool IsIR { get { return false; } }
    public bool IsDVD { get { return false; } }
    public bool IsConnected { get { return true; } }
    public bool IsAutomated { get { return true; } }
    public bool IsEXE { get { return false; } }
    public bool IsSerial { get { return false; } }
    public bool IsSocket { get { return false; } }
    public bool IsMessage { get { return false; } }
    public string Message { get { return ""; } }
    public bool IsLocal { get { return true; } }
    public bool IsFullscreen { get { return _IsFullscreen; } set { _IsFullscreen = value; } }

    public void SetDelay(double delay)
    { }

    public void SetRange(bool isVideo)
    {
      //True for video, false for full
      _IsVideo = isVideo;
    }

    public void EnableFullScreen(bool mode)
    {
      IsFullscreen = mode;
    }

    /// <summary>
    /// Blocks the caller until the queued command signals its processing handle, so the pattern is
    /// applied before this returns true. isTenBit is sent inverted as Is8Bit.
    /// </summary>
    public bool CommandRGB(int redLevel, int greenLevel, int blueLevel, bool isTenBit, int windowSize)
    {
      var command = new ClientCommandAdapter(Commands.SOURCE_PATTERN_SINGLE);
      command.PatternData.Add(PatternDataType.PATTERN_INFO, new RGB_SourcePattern() { RedLevel = redLevel, GreenLevel = greenLevel, BlueLevel = blueLevel, Is8Bit = !isTenBit, CommandWindowSize = windowSize });
      ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);
      command.ProcessingHandle.WaitOne();

      return true;
    }

    public bool CommandV4(string command, int level, bool isTenBit)
    {
      ISourcePattern sourcePattern = null;

      // Known names map to fixed patterns. Other names go by their "user" or "tg18" prefix, and
      // any other prefix throws.
      switch (command)
      {
        case "Brightness":
          sourcePattern = new SourcePattern() { MetaCommand = "BRIGHTNESS", Command = "BRIGHTNESS" };
          break;
        case "Contrast":
          sourcePattern = new SourcePattern() { MetaCommand = "CONTRAST", Command = "CONTRAST" };
          break;
        case "Colorbars":
          sourcePattern = new SourcePattern() { MetaCommand = "COLOR", Command = "COLOR" };
          break;
        case "Gradient":
          // Video range starts at 16 and full range at 0, and both ramp to 255. The splits equal
          // the span: 255 - 16 = 239 for video and 255 for full.
          sourcePattern = new GradientPattern() { Start_Red = (_IsVideo ? 16 : 0), Start_Green = (_IsVideo ? 16 : 0), Start_Blue = (_IsVideo ? 16 : 0),
                                                  End_Red = 255, End_Green = 255, End_Blue = 255, Steps = 255, Splits = (_IsVideo ? 239 : 255) };
          break;
        case "Sharpness":
          sourcePattern = new SourcePattern() { MetaCommand = "SHARPNESS", Command = "SHARPNESS" };
          break;
        case "BLACK":
          // Black follows the same range rule: level 16 for video and 0 for full, always as an
          // 8-bit full window.
          sourcePattern = new RGB_SourcePattern() { RedLevel = (_IsVideo ? 16 : 0), GreenLevel = (_IsVideo ? 16 : 0), BlueLevel = (_IsVideo ? 16 : 0), Is8Bit = true, CommandWindowSize = 100 };
          break;
        default:
          if (command.Substring(0, 4) == "user")
          {
            string res = command.Substring(14);
            sourcePattern = new SourcePattern() { MetaCommand = "X_USER" + res };
          }
          else
          if (command.Substring(0, 4) == "tg18")
          {
            // With five or fewer characters the code stays empty, so the enum parse is expected to
            // fail.
            string patternCode = "";
            if (command.Length > 5)
            {
              patternCode = command.Substring(5);
              // Hyphens become underscores so the text can match DicomPatternID member names.
              patternCode = patternCode.Replace('-', '_');
            }
            DicomPatternID did;
            // If the name matches no enum member, no pattern is built and the method returns
            // false.
            if (AppUtility.EnumTryParse(patternCode, out did))
            {
              sourcePattern = new SourcePattern() { MetaCommand = "X_USER" + did };
            }
          }
          else
            throw new ArgumentOutOfRangeException("patternInfo", "pattern info unkown\n\n" + command);
          break;
      }

      // Only a built pattern is sent. Like CommandRGB, this waits on the processing handle before
      // returning.
      if (sourcePattern != null)
      {
        var patternCommand = new ClientCommandAdapter(Commands.SOURCE_PATTERN_SINGLE);
        patternCommand.PatternData.Add(PatternDataType.PATTERN_INFO, sourcePattern);
        ClientBootstrapper.CommandQueue.EnqueueSyncCommand(patternCommand);
        patternCommand.ProcessingHandle.WaitOne();

        return true;
      }
      else
        return false;
    }

    public bool ANSI_Command(int rows, int cols, bool isInverse)
    {
      return true;
    }

    public bool ReSync()
    {
      return true;
    }
    public bool SetDVDPlayer(int playerID)
    {
      return true;
    }
    public bool SetColorspace(string bytesAsString, string name)
    {
      // Each char is cast to one byte, which keeps only its low 8 bits. The array length equals
      // the string length.
      byte[] lBytes = new byte[bytesAsString.Length];
      for (int i = 0; i < bytesAsString.Length; i++)
      {
        lBytes[i] = (byte)bytesAsString[i];
      }

      ICC_Matrix_Data icc_data = new ICC_Matrix_Data(lBytes);

      var command = new ClientCommandAdapter(Commands.SOURCE_SET_PATTERN_GEN_SETTING);

      // The settings type is set before the ICC data so the command carries both keys when it is
      // queued.
      command.PatternData[PatternDataType.SETTINGS_TYPE] = PatternGenSettingsTypes.SETTINGS_COLORSPACE;

      command.PatternData[PatternDataType.SETTINGS_INFO] = icc_data;

      ClientBootstrapper.CommandQueue.EnqueueSyncCommand(command);
      command.ProcessingHandle.WaitOne();

      return true;
    }
    public bool SetControlValue(string key, double value)
    {
      return true;
    }
    public double GetControlValue(string key)
    {
      return 0;
    }
    public string GetControlList(string key)
    {
      return string.Empty;
    }
    public string GetControlString(string key) { return string.Empty; }
    public string GetEdid() { return string.Empty; }
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public void Dispose(){}

    public bool SetControlString(string key, string value, bool updateNow) { return true; }
  } // class
}
