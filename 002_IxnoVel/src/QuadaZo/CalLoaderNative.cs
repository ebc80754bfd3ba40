using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

using CalAppPlatform;

namespace QuadaZo
{
  public class CalLoaderNative : ICalLoader
  {
    /// <summary>
    /// Writes into a PATH-appended directory must happen before the first call here, because that
    /// call loads the native library.
    /// </summary>
    [DllImport("CalMANv6.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool CM_SDK_Initialize(ref CM_InitStruct cmInit, [In] WriteLoggingCall writeLog, [In] DecryptToCallback decrypt);
    [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void CM_SDK_Cleanup();

    public string LoaderXMLPath { get; private set; }
    public string UserName { get; private set; }
    private WriteLoggingCall writeLog;
    private DecryptToCallback decrypt;

    public CalLoaderNative(CalAppPlatform.ILoaderPaths loaderInfo)
    {
      // CommonDirPath goes at the end of PATH so the native library and its dependencies can be
      // found there. Earlier PATH entries still take precedence.
      AddEnvironmentPaths(new string[] { loaderInfo.CommonDirPath });

      CM_InitStruct initStruct = new CM_InitStruct();

      // Every path is a zero-filled 4096-byte ASCII buffer.
      initStruct.Path = StringToByte(loaderInfo.LoaderFilePath, 4096);
      initStruct.ProfilePath = StringToByte(loaderInfo.LoaderFilePath, 4096);
      initStruct.LutPath = StringToByte(loaderInfo.LoaderFilePath, 4096);
      initStruct.DataPath = StringToByte(loaderInfo.DataFolderPath, 4096);

      initStruct.DllPath = StringToByte(loaderInfo.CommonDirPath, 4096);

      // The delegates are kept in fields so the native side's callbacks stay reachable and are not
      // collected while the engine runs.
      writeLog = new WriteLoggingCall(WinNative_Bootstrapper.NativeLogger.WriteDLLMessageDelegate);
      decrypt = new DecryptToCallback(CalAppPlatform.CalXML_Writer.DecryptTo);

      var lastError = CalDLL.GetError();
      try
      {
        if (CM_SDK_Initialize(ref initStruct, writeLog, decrypt) == false)
        {
          lastError = CalDLL.GetError();
          throw new ArgumentException(String.Format("Loader failed, last error: " + lastError));
        }
      }
      catch (Exception e)
      {
        // The failure is logged here and then rethrown to the caller.
        CalAppPlatform.AppLogger.WriteExceptionMessage(e);
        throw e;
      }

      // This runs only after the native initialize succeeds.
      LogLevel = 0xFF;
    }

    #region ICalLoader Members

    public bool LicenseAdd(string license, string serialNumber)
    {
      return (1==0);
    }

    public string LicenseEnum(string serialNumber)
    {
      return "=000010,97,000000,99";
    }

    public void LicenseErase(string serialNumber)
    {
    }

    public string LicenseInformation(string serialNumber)
    {
      return "";
    }

    public string LicenseLicenses(string serialNumber)
    {
      return "";
    }

    public int LogLevel { get { return _LogLevel; } set { _LogLevel = value; } }

    public string LicenseDevices
    {
      get { return "CalMANv5"; }
    }

    public string LicensedClientList
    {
      get { return ""; }
    }

    public event EventHandler LicenseChange;

    void OnLicenseChange()
    {
      EventHandler handler = LicenseChange;
      if (handler != null)
        handler(this, new EventArgs());
    }

    public string Version { get { return ""; } }

    /// <summary>
    /// The native engine offers no object encryption.
    /// </summary>
    public byte[] EncryptObject(string passphrase, string signature, string key, string buffer)
    {
      throw new NotSupportedException("The native engine offers no object encryption");
    }

    public string DecryptObject(string passphrase, string signature, string key, byte[] buffer)
    {
      throw new NotSupportedException("The native engine offers no object encryption");
    }

    public byte[] DecryptData(string secureKeyId, byte[] buffer)
    {
      throw new NotSupportedException("The native engine offers no object encryption");
    }

    public string SerialPortsEx { get { return ""; } }

    public int SerialPorts { get { return 0; } } 

    public string LicenseCachePath { get; set; }
    #endregion

    #region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
      // Cleanup runs at most once. Later calls only set the flag again.
      if (!this.disposedValue)
      {
        CM_SDK_Cleanup();
      }
      this.disposedValue = true;
    }
    #endregion

    private bool disposedValue = false;

    private int _LogLevel;

    public void Dispose()
    {
      // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private static byte[] StringToByte(string val, int length)
    {
      // Text longer than the buffer is cut to its length. Non-ASCII characters encode as '?'.
      if (val.Length > length)
        val = val.Substring(0, length);

      var toPath = System.Text.Encoding.ASCII.GetBytes(val);
      byte[] nullPath = new byte[length];
      // Bytes past the string stay zero. For example, "C:\x" fills 4 bytes and leaves 4092 zeros
      // as terminator.
      Array.Copy(toPath, nullPath, toPath.Length);

      return nullPath;
    }

    private static void AddEnvironmentPaths(IEnumerable<string> paths)
    {
      // A missing PATH is treated as empty, which gives a leading separator before the new
      // entries.
      var path = new[] { Environment.GetEnvironmentVariable("PATH") ?? string.Empty };

      string newPath = string.Join(Path.PathSeparator.ToString(), path.Concat(paths));

      Environment.SetEnvironmentVariable("PATH", newPath);
    }
  }
}
