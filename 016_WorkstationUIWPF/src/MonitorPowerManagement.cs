/*
 * Registers a WPF window's handle for power-setting notifications about monitor power and
 * unregisters it when the object is finalized. The public constants and the POWERBROADCAST_SETTING
 * struct mirror Win32 values and layout for reading WM_POWERBROADCAST messages, but this class
 * only registers and unregisters.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace WorkstationUI_WPF
{
  //couple of good urls:
  // https://msdn.microsoft.com/en-us/library/windows/hardware/ff557730(v=vs.71).aspx
  class MonitorPowerManagement
  {
  /// <summary>
  /// Holds the window whose handle was registered in the constructor.
  /// </summary>
  HwndSource source;

  public const int WM_POWERBROADCAST = 0x0218;  // msg == WM_POWERBROADCAST
  /// <summary>
  /// Passed by ref to RegisterPowerSettingNotification, so it cannot be readonly; a readonly static
  /// field could not be passed by ref here.
  /// </summary>
  public static Guid GUID_MONITOR_POWER_ON = new Guid(0x02731015, 0x4510, 0x4526, 0x99, 0xe6, 0xe5, 0xa1, 0x7e, 0xbd, 0x1a, 0xea);  //monitor power setting guid

  /// <summary>
  /// The constructor passes 0, which marks the recipient as a window handle rather than a service
  /// handle.
  /// </summary>
  public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
  public const int DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001;

  public const int PBT_APMQUERYSUSPEND = 0x0000;
  public const int PBT_APMQUERYSTANDBY = 0x0001;
  public const int PBT_APMQUERYSUSPENDFAILED = 0x0002;
  public const int PBT_APMQUERYSTANDBYFAILED = 0x0003;
  public const int PBT_APMSUSPEND = 0x0004;
  public const int PBT_APMSTANDBY = 0x0005;
  public const int PBT_APMRESUMECRITICAL = 0x0006;
  public const int PBT_APMRESUMESUSPEND = 0x0007;
  public const int PBT_APMRESUMESTANDBY = 0x0008;
  public const int PBT_APMBATTERYLOW = 0x0009;
  public const int PBT_APMPOWERSTATUSCHANGE = 0x000A;
  public const int PBT_APMOEMEVENT = 0x000B;
  public const int PBT_APMRESUMEAUTOMATIC = 0x0012;
  public const int PBT_POWERSETTINGCHANGE = 0x8013;

  /// <summary>
  /// Registration handle returned by RegisterPowerSettingNotification and needed to unregister;
  /// IntPtr.Zero if registration failed.
  /// </summary>
  private IntPtr RegReturnValue; //return handle

  [DllImport("User32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

  [DllImport("User32", CallingConvention = CallingConvention.StdCall)]
  static extern bool UnregisterPowerSettingNotification(IntPtr handle);

  /// <summary>
  /// Data is a single byte standing for the first byte of the payload that follows DataLength.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 4)]
  internal struct POWERBROADCAST_SETTING
  {
    public Guid PowerSetting;
    public uint DataLength;
    public byte Data;
  }


  //ctor
  public MonitorPowerManagement(ref HwndSource source)
  {
    // source.Handle must already be a live window handle, or the notifications have no recipient.
    RegReturnValue = RegisterPowerSettingNotification(source.Handle, ref GUID_MONITOR_POWER_ON, 0);
    this.source = source;
  }

  /// <summary>
  /// Runs on the finalizer thread at a time the GC chooses, so the window may stop getting
  /// notifications well after this object is unreachable, or may already be gone.
  /// </summary>
  ~MonitorPowerManagement()
  {
    UnregisterPowerSettingNotification(RegReturnValue);
  }
  } //class
} //namespace
