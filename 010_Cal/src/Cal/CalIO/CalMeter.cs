using System;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// A meter: the platform's ICalMeter for the init object, made by the hardware factory of the
	/// running Bootstrapper, with its settings and profiles.
	/// </summary>
	public class CalMeter : ICalHardware, IDisposable
	{
		/// <summary>
		/// Type ID of the virtual meter.
		/// </summary>
		public const int VirtualMeterTypeID = 11;

		/// <summary>
		/// Raised after every read of any meter.
		/// </summary>
		public static event EventHandler MeterRead;

		private ICalMeter meter;
		private object syncRoot = new object();

		internal CalMeter(MeterInitObject meterInit)
		{
			int serial;
			int.TryParse(meterInit.MeterSerial, out serial);
			meter = Bootstrapper.Instance.FactorySource.GetMeter(serial, meterInit.MeterDeviceInfo);
			Init(meterInit);
		}

		internal CalMeter(Bootstrapper loader, int manufacture, string ipAddress)
		{
			string meterInfo;
			meter = loader.FactorySource.GetMeter(manufacture, ipAddress, out meterInfo);
			Init(new MeterInitObject(manufacture, meter.SerialNumber, new MeterDeviceInfo() { MeterTypeID = manufacture, Dll = ipAddress, Model = meterInfo }));
		}

		private void Init(MeterInitObject meterInit)
		{
			InitedFrom = meterInit;
			SettingsAndProfiles = meterInit.Profile ?? new MeterSettingsAndProfiles(meterInit);
			if (meter.IsConnected && SettingsAndProfiles.Mode != null)
			{
				meter.SetMeterMode(SettingsAndProfiles.Mode.Value);
			}
		}

		public MeterInitObject InitedFrom { get; private set; }
		public MeterSettingsAndProfiles SettingsAndProfiles { get; private set; }
		public int MeterTypeID { get { return InitedFrom.MeterTypeID; } }
		public string MeterName { get { return meter.Name; } }
		public string NativeMeterSerial { get { return meter.DeviceSerialNumber; } }
		public string QualifiedName { get { return InitedFrom.MeterTypeID + "_" + InitedFrom.MeterSerial; } }
		public object SyncRoot { get { return syncRoot; } }

		public bool IsLicensed { get { return meter.IsLicensed; } }
		public bool IsConnected { get { return meter.IsConnected; } }
		public bool RequiresActivation { get { return false; } }
		public bool IsSimulated { get { return InitedFrom.MeterTypeID == VirtualMeterTypeID; } }
		public bool IsSpectrometer { get { return meter.IsSpectrometer; } }
		public bool IsSync { get { return meter.CanSync; } }
		public bool IsCalibrated { get { return meter.IsCalibrated; } }
		public bool IsReady { get { return meter.IsConnected && (!meter.RequiresInit || meter.IsCalibrated); } }
		public bool IsLidSupported { get { return meter.IsLidSupported; } }

		public MeterMode[] SupportedMeterModes { get { return InitedFrom.MeterDeviceInfo.Modes; } }

		public MeterMode MeterMode
		{
			get { return SettingsAndProfiles.Mode; }
			set
			{
				SettingsAndProfiles.Mode = value;
				meter.SetMeterMode(value.Value);
			}
		}

		public MeterProfile CurrentProfile
		{
			get { return SettingsAndProfiles.CurrentProfile; }
			set { SettingsAndProfiles.CurrentProfile = value; }
		}

		/// <summary>
		/// The result of the last DoRead; ValidRead is false when it failed.
		/// </summary>
		public ReadResult LastRead { get; private set; }

		/// <summary>
		/// Plays the series-complete sound after a series of reads.
		/// </summary>
		public bool PlaySound { get; set; }

		/// <summary>
		/// Initialises the meter (dark calibration) when it needs it or when forced.
		/// </summary>
		public bool Initialize(bool now, bool force)
		{
			return DoDarkCalibration(now, force);
		}

		public bool DoDarkCalibration(bool now, bool force)
		{
			if (meter.RequiresInit || force)
			{
				return meter.DoInit(now);
			}
			return true;
		}

		public bool SetAMSRawDataFlag(bool flag) { return meter.SetAMSRawDataFlag(flag); }
		public bool SetCalibrationMatrix3x5Data(double[] matrix) { return meter.SetCalibrationMatrix3x5Data(matrix); }
		public bool Calculate3x5Matrix(double[] c6data, double[] amsData, ref double[] resultData) { return meter.Calculate3x5Matrix(c6data, amsData, ref resultData); }
		public bool GetAGAIN(ref int aGAIN) { return meter.GetAGAIN(ref aGAIN); }
		public bool GetATIME(ref int aTIME) { return meter.GetATIME(ref aTIME); }

		public bool SyncToCRT(bool highPrecision, bool tuneCalibration)
		{
			return meter.DoSync(highPrecision);
		}

		public bool TryGetLidState(out int lidState)
		{
			return meter.TryGetLidState(out lidState);
		}

		public void EnableLidState(bool enable)
		{
			meter.EnableLidState(enable);
		}

		/// <summary>
		/// Takes one reading of the kind readInfo asks for, stores it in LastRead and sets
		/// readDone. A TriggerReading waits for the light to change from its YTrigger. A failed
		/// read leaves a result whose ValidRead is false.
		/// </summary>
		public void DoRead(EventWaitHandle readDone, ReadTypeInfo readInfo)
		{
			ReadResult result = null;
			try
			{
				int exposure = (int)SettingsAndProfiles.HighExposure;
				lock (syncRoot)
				{
					if (readInfo.ReadType == ReadTypes.Spectrum)
					{
						SpectrumReadResult spectrum = new SpectrumReadResult(Illuminants.E, DateTime.Now);
						if (meter.ReadSpectrum(exposure))
						{
							for (int i = 0; i < meter.SpectrumSamples; i++)
							{
								spectrum.SpectrumData.Add(new WaveLengthData(meter.SpectrumBase + i * meter.SpectrumIncrement, meter.GetSpectrumIntensity(i)));
							}
							spectrum.ValidRead = true;
						}
						result = spectrum;
					}
					else
					{
						bool read;
						TriggerReading trigger = readInfo as TriggerReading;
						if (trigger != null)
						{
							read = meter.TriggerXYZ(exposure, 60, trigger.YTrigger);
						}
						else
						{
							read = meter.ReadXYZ(exposure);
						}
						if (readInfo.ReadType == ReadTypes.Y)
						{
							result = new YReadResult(DateTime.Now) { Y = meter.Y, ValidRead = read };
						}
						else
						{
							result = new XYZReadResult(DateTime.Now) { X = meter.X, Y = meter.Y, Z = meter.Z, IR2 = meter.IR2, ValidRead = read };
						}
					}
				}
				if (!result.ValidRead)
				{
					AppLogger.LogMessage(LoggingCategory.Error, "Meter read failed: " + meter.Name + " error " + meter.LastError);
				}
			}
			catch (Exception ex)
			{
				AppLogger.WriteExceptionMessage(ex);
				result = new XYZReadResult(DateTime.Now);
			}
			finally
			{
				LastRead = result ?? new XYZReadResult(DateTime.Now);
				readDone.Set();
			}
			MeterRead?.Invoke(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			meter.Dispose();
		}
	}
}
