using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalAppPlatform;
using Valmenex.LorneBex;

namespace Cal.CalIO
{
	/// <summary>
	/// A pattern source: the platform's ICalSource for the init object, made by the hardware
	/// factory of the running Bootstrapper.
	/// </summary>
	public class CalPatternSource : ICalHardware, IDynamicControlObject, IDisposable
	{
		/// <summary>
		/// Keys of the source controls that hold a custom window's size and APL in percent.
		/// </summary>
		public const string CustomSizeKey = "CustomSize";
		public const string CustomAplKey = "CustomApl";

		private ICalSource source;
		private object syncRoot = new object();

		internal CalPatternSource(SourceInitObject sourceInit)
		{
			InitedFrom = sourceInit;
			source = Bootstrapper.Instance.FactorySource.GetSource(sourceInit);
			Delay = sourceInit.Delay;
			source.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
			AvailableControls = CalDisplay.GetControls(this, sourceInit.SourceInfo.Controls);
			SourcesSizes_XML sizes = sourceInit.SourceInfo.Sizes;
			if (sizes != null && sizes.Sizes != null && sizes.Sizes.Length > 0)
			{
				CurrentWindowSize = sizes.Sizes.FirstOrDefault(size => size.Value == sizes.DefaultSize) ?? sizes.Sizes[0];
			}
		}

		public SourceInitObject InitedFrom { get; private set; }
		public SourceDeviceInfo DeviceInfo { get { return InitedFrom.SourceInfo; } }
		public string Name { get { return source.Name; } }
		public string QualifiedName { get { return InitedFrom.SourceKey + "_" + InitedFrom.InstanceNumber; } }
		public object SyncRoot { get { return syncRoot; } }
		/// <summary>
		/// Seconds the source waits after each pattern.
		/// </summary>
		public double Delay
		{
			get { return delay; }
			set
			{
				delay = value;
				source.SetDelay(value);
			}
		}
		private double delay;
		public Dictionary<string, DynamicControl> AvailableControls { get; private set; }

		public bool IsLicensed { get { return source.IsLicensed; } }
		public bool IsConnected { get { return source.IsConnected; } }
		public bool RequiresActivation { get { return false; } }
		public bool IsAutomated { get { return source.IsAutomated; } }
		public bool IsIR { get { return source.IsIR; } }
		/// <summary>
		/// A source that is neither automated nor IR nor a DVD is shown by hand: the user is asked
		/// to put up each pattern.
		/// </summary>
		public bool IsSimulated { get { return !source.IsAutomated && !source.IsIR && !source.IsDVD; } }
		public int BitDepth { get { return source.Bits; } }

		public bool ICC_PatternsEnabled { get; set; }
		/// <summary>
		/// Set before a run so the first pattern is sent even if it equals the last one.
		/// </summary>
		public bool ForcePattern { get; set; }
		public SourceSize CurrentWindowSize { get; set; }

		/// <summary>
		/// While set, ShowPattern sends nothing and reports the pattern as shown.
		/// </summary>
		public bool SupressPatterns { get; set; }

		/// <summary>
		/// The HDR metadata the source sends with its patterns, through its control of that name.
		/// </summary>
		public HDRMetadataModes HDRMetaDataMode
		{
			get { return hdrMetaDataMode; }
			set
			{
				hdrMetaDataMode = value;
				source.SetControlString("HDRMetaDataMode", value.ToString(), true);
			}
		}
		private HDRMetadataModes hdrMetaDataMode;

		public ISourcePattern LastPattern { get; private set; }
		public ShowPatternResult LastPatternIOResult { get; private set; }

		public void EnableFullScreen(bool mode)
		{
			source.EnableFullScreen(mode);
		}

		public string GetWindowSize()
		{
			return CurrentWindowSize == null ? "" : CurrentWindowSize.Key;
		}

		/// <summary>
		/// Shows the pattern and sets waitHandle when done; LastPatternIOResult tells whether it
		/// was shown (Read), refused (Cancel), not sent (NoAction) or failed (PatternNotShown).
		/// </summary>
		public void ShowPattern(ISourcePattern pattern, PatternAdaptive3D_Spline patternLUT, IOptions options, IUserInteraction userPrompt,
								PatternShowTypes showType, EventWaitHandle waitHandle, string status_msg = "")
		{
			try
			{
				if (showType == PatternShowTypes.NoAction || showType == PatternShowTypes.HideAll)
				{
					LastPatternIOResult = ShowPatternResult.NoAction;
					return;
				}
				LastPattern = pattern;
				PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("LastPattern"));
				ForcePattern = false;
				if (SupressPatterns)
				{
					LastPatternIOResult = ShowPatternResult.Read;
					return;
				}
				if (!source.IsAutomated && !source.IsIR)
				{
					// The user puts the pattern up by hand and confirms it.
					DialogResult answer = userPrompt == null ? DialogResult.OK : userPrompt.GetUserResponse(
						Localizer.LOC("DISPLAY_PATTERN").Replace("{0}", pattern.PatternName ?? pattern.Command));
					LastPatternIOResult = answer == DialogResult.Cancel ? ShowPatternResult.Cancel : ShowPatternResult.Read;
					return;
				}
				source.SetRange(pattern.IsVideoLevel);
				bool isTenBit = !pattern.Is8Bit;
				int windowSize = pattern.CommandWindowSize != 0 ? pattern.CommandWindowSize : (CurrentWindowSize == null ? 0 : CurrentWindowSize.Value);
				bool shown;
				switch (pattern.PatternType)
				{
					case SourcePatternType.CommandRGB:
						RGB_SourcePattern rgb = (RGB_SourcePattern)pattern;
						int red = rgb.RedLevel, green = rgb.GreenLevel, blue = rgb.BlueLevel;
						if (patternLUT != null && !isTenBit && !patternLUT.IsUnity)
						{
							// The virtual LUT corrects the levels before they are sent.
							byte r = (byte)red, g = (byte)green, b = (byte)blue;
							patternLUT.Interpolate_RGB_8Bit(ref r, ref g, ref b, pattern.IsVideoLevel);
							red = r; green = g; blue = b;
						}
						shown = source.CommandRGB(red, green, blue, isTenBit, windowSize);
						break;
					case SourcePatternType.ANSI_Command:
						ANSI_Pattern ansi = (ANSI_Pattern)pattern;
						shown = source.ANSI_Command(ansi.Cols, ansi.Rows, ansi.IsInverse);
						break;
					default:
						int level = pattern is ISourcePatternCommandV4 v4 ? v4.Level : 0;
						shown = source.CommandV4(pattern.Command, level, isTenBit);
						break;
				}
				LastPatternIOResult = shown ? ShowPatternResult.Read : ShowPatternResult.PatternNotShown;
			}
			catch (Exception ex)
			{
				AppLogger.WriteExceptionMessage(ex);
				LastPatternIOResult = ShowPatternResult.PatternNotShown;
			}
			finally
			{
				waitHandle.Set();
			}
		}

		/// <summary>
		/// Runs a basic source command under the source's lock, hands its result to completed
		/// and sets waitHandle.
		/// </summary>
		public bool ExecuteSourceBasicCommand(EventWaitHandle waitHandle, Func<bool> action, Action<bool> completed)
		{
			bool result;
			try
			{
				lock (syncRoot)
				{
					result = action();
				}
				completed(result);
			}
			finally
			{
				waitHandle.Set();
			}
			return result;
		}

		public bool ExecuteCommandV4(string command, int level, bool isTenBit)
		{
			return source.CommandV4(command, level, isTenBit);
		}

		public string GetEdid()
		{
			return source.GetEdid();
		}

		/// <summary>
		/// Tells those bound to the source's patterns to read them again, after the source's own
		/// pattern list changed.
		/// </summary>
		public void RefreshPatterns()
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("DeviceInfo"));
		}

		#region IDynamicControlObject
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public event EventHandler ControlsCommitted;

		public double GetControlValue(string key) { return source.GetControlValue(key); }
		public bool SetControlValue(string key, double value, bool immediate) { return source.SetControlValue(key, value); }
		public string GetControlValuesList(string key) { return source.GetControlList(key); }
		public bool ClearCache(string key) { return false; }
		public string GetControlTextValue(string key) { return source.GetControlString(key); }
		public bool SetControlStringValue(string key, string value, bool immediate) { return source.SetControlString(key, value, immediate); }
		public bool IsFastUpdate { get { return false; } }
		public bool IsControlsDirty { get { return false; } }
		#endregion

		public void Dispose()
		{
			source.Dispose();
		}
	}
}
