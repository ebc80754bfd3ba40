/*
 * Keeps a window's chosen run type in step with the run types the caller allows and the ones the
 * app's licenses grant. A binding on the app context feeds CurrentRunTypeLicenses, and each change
 * reruns SetupRunTypes. SetupRunTypes narrows the requested list to licensed, enabled types,
 * refreshes one flag per run type, and moves CurrentRunType to the first supported type if the
 * current one dropped out. Every write to CurrentRunType passes through CheckNewRunType, so while
 * any type is supported the value stays among them. The choice is saved and restored as the enum
 * name.
 */
using CalAppPlatform;
using CalBinding;
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalMAN_Workflow
{
	public class RunTypeProperty : PropertiesControlVM
	{
		/// <summary>
		/// Defaults to null, which SetupRunTypes treats as no license restriction; its change
		/// callback refilters SupportedRunTypes at once.
		/// </summary>
		public static readonly SimpleDependencyProperty CurrentRunTypeLicensesProperty = SimpleDependencyProperty.Register(
			"CurrentRunTypeLicenses",
			typeof(RunTypeLicenses),
			typeof(RunTypeProperty),
			new PropertyChangedCallback(UpdateSupportedRunTypes),
			null, null);

		/// <summary>
		/// Defaults to GrayScale; CheckNewRunType coerces each new value before RunTypeUpdated
		/// announces the change.
		/// </summary>
		public static readonly SimpleDependencyProperty CurrentRunTypeProperty = SimpleDependencyProperty.Register(
			"CurrentRunType",
			typeof(RunType),
			typeof(RunTypeProperty),
			new PropertyChangedCallback(RunTypeUpdated),
			new CoerceValueCallback(CheckNewRunType),
			RunType.GrayScale);

		private const string RUNTYPE_KEY = "RunType";
		private CalAppContext CurrentAppContext;

		public RunType[] SupportedRunTypes { get; private set; }
		/// <summary>
		/// The caller's list before license filtering, kept so SetupRunTypes can refilter from it
		/// whenever the licenses change.
		/// </summary>
		protected RunType[] RequestedSupportedRunTypes { get; private set; }

		public RunTypeProperty(RunType[] supportedRunTypes, CalAppContext currentAppContext)
		{
			CurrentAppContext = currentAppContext;
			this.InitProperty(supportedRunTypes, null);
		}

		public RunTypeProperty(RunType[] supportedRunTypes, CalAppContext currentAppContext, ChildWindowSaved restoreData)
		{
			CurrentAppContext = currentAppContext;
			InitProperty(supportedRunTypes, restoreData);
		}

		private void InitProperty(RunType[] supportedRunTypes, ChildWindowSaved restoreData)
		{
			// Assigned before the binding is set, since the license change callback reaches
			// SetupRunTypes, which iterates this array.
			RequestedSupportedRunTypes = supportedRunTypes;
			BindingOperations.SetBinding(this, CurrentRunTypeLicensesProperty, new Binding("LicensedFeatures.CurrentPermissions.RunTypes")
			{
				Source = CurrentAppContext
			});

			// Called directly so SupportedRunTypes and the flags are set even if the binding
			// raises no change callback. Restoring comes after, so the saved type is checked
			// against the filtered list.
			SetupRunTypes();
			RestoreData(restoreData);
		}

		/// <summary>
		/// Keeps requested types that are in the license table with Enabled set, in requested
		/// order; with no licenses it copies the requested list. Example: requested {GrayScale,
		/// Gamut, Cube}, with GrayScale enabled, Gamut disabled and Cube absent, gives {GrayScale}.
		/// </summary>
		private void SetupRunTypes()
		{
			if (CurrentRunTypeLicenses != null)
			{
				List<RunType> supportedTypes = new List<RunType>();
				foreach (RunType type in this.RequestedSupportedRunTypes)
				{
					if(CurrentRunTypeLicenses.LicensedRunTypes.Keys.Contains(type) && CurrentRunTypeLicenses.LicensedRunTypes[type].Enabled)
					{
						supportedTypes.Add(type);
					}
				}
				SupportedRunTypes = supportedTypes.ToArray();
			}
			else
			{
				SupportedRunTypes = RequestedSupportedRunTypes.ToArray();
			}


			GrayscaleEnabled = SupportedRunTypes.Contains(RunType.GrayScale);
			GamutEnabled = SupportedRunTypes.Contains(RunType.Gamut);
			SpectrumEnabled = SupportedRunTypes.Contains(RunType.Spectrum);
			GamutLuminanceEnabled = SupportedRunTypes.Contains(RunType.GamutLuminanceRamps);
			GamutSaturationEnabled = SupportedRunTypes.Contains(RunType.GamutSaturationRamps);
			CubeEnabled = SupportedRunTypes.Contains(RunType.Cube);
			ColorCheckerEnabled = SupportedRunTypes.Contains(RunType.ColorChecker);
			UniformityEnabled = SupportedRunTypes.Contains(RunType.Uniformity);
			HistoryEnabled = SupportedRunTypes.Contains(RunType.History);

			// The fallback passes CheckNewRunType because it is in the list. With an empty list
			// the current type is left as it is.
			if (SupportedRunTypes.Length != 0 && !SupportedRunTypes.Contains(CurrentRunType))
			{
				CurrentRunType = SupportedRunTypes[0];
			}
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData == null)
			{
				return;
			}

			// A missing RunType entry changes nothing. A name that parses but is not supported is
			// ignored. A name Enum.Parse rejects throws and is handled in the catch.
			ChildWindowSavedProperty prop = restoreData.Properties.FindNode(RUNTYPE_KEY);
			if (prop != null)
			{
				try
				{
					RunType runType = (RunType)Enum.Parse(typeof(RunType), prop.Value);
					if (SupportedRunTypes.Contains(runType))
					{
						CurrentRunType = runType;
					}
				}
				catch
				{
					// Uses the first supported type, or the enum's default value when none is
					// supported.
					CurrentRunType = SupportedRunTypes.FirstOrDefault();
				}
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			saveData.Properties.Add(new ChildWindowSavedProperty(RUNTYPE_KEY, this.CurrentRunType.ToString()));
		}

		private static void RunTypeUpdated(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			RunType newType = (RunType)e.NewValue;
			(d as RunTypeProperty).OnPropertyChanged("CurrentRunType");
		}

		/// <summary>
		/// Coercion order: accept the new value if supported; else keep the value CurrentRunType
		/// reads if that is still supported; else take the first supported type or the enum's
		/// default. Example: supported {Gamut, Cube}, current Cube, assigning Spectrum leaves Cube.
		/// </summary>
		private static object CheckNewRunType(SimpleDependencyObject d, object value)
		{
			RunTypeProperty runTypeProperty = d as RunTypeProperty;
			RunType newType = (RunType)value;
			if (runTypeProperty.SupportedRunTypes.Contains(newType))
			{
				return newType;
			}
			else if (runTypeProperty.SupportedRunTypes.Contains(runTypeProperty.CurrentRunType))
			{
				return runTypeProperty.CurrentRunType;
			}

			return runTypeProperty.SupportedRunTypes.FirstOrDefault();
		}

		public RunType CurrentRunType
		{
			get
			{
				object tempVal = base.GetValue(CurrentRunTypeProperty);

				// A stored object that is not a RunType, such as null, reads as GrayScale.
				if (!(tempVal is RunType))
				{
					tempVal = RunType.GrayScale;
				}
				return (RunType)tempVal;
			}
			set
			{
				base.SetValue(CurrentRunTypeProperty, value);
			}
		}

		private static void UpdateSupportedRunTypes(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			RunTypeProperty runTypeProperty = obj as RunTypeProperty;
			if (runTypeProperty != null)
			{
				runTypeProperty.SetupRunTypes();
			}
		}

		public RunTypeLicenses CurrentRunTypeLicenses
		{
			get
			{
				return (RunTypeLicenses)base.GetValue(CurrentRunTypeLicensesProperty);
			}
			set
			{
				base.SetValue(CurrentRunTypeLicensesProperty, value);
			}
		}

		/// <summary>
		/// Each flag below tells whether SupportedRunTypes holds its run type. In this class only
		/// SetupRunTypes writes them, and they notify only on a real change.
		/// </summary>
		private bool _GrayscaleEnabled;
		public bool GrayscaleEnabled
		{
			get
			{
				return _GrayscaleEnabled;
			}
			set
			{
				if (_GrayscaleEnabled != value)
				{
					_GrayscaleEnabled = value;
					this.OnPropertyChanged("GrayscaleEnabled");
				}
			}
		}

		private bool _GamutEnabled;
		public bool GamutEnabled
		{
			get
			{
				return _GamutEnabled;
			}
			set
			{
				if (_GamutEnabled != value)
				{
					_GamutEnabled = value;

					this.OnPropertyChanged("GamutEnabled");
				}
			}
		}

		private bool _SpectrumEnabled = false;
		public bool SpectrumEnabled
		{
			get
			{
				return _SpectrumEnabled;
			}
			set
			{
				if (_SpectrumEnabled != value)
				{
					_SpectrumEnabled = value;

					this.OnPropertyChanged("SpectrumEnabled");
				}
			}
		}

		private bool _GamutLuminanceEnabled;
		public bool GamutLuminanceEnabled
		{
			get
			{
				return _GamutLuminanceEnabled;
			}
			set
			{
				if (_GamutLuminanceEnabled != value)
				{
					_GamutLuminanceEnabled = value;
					this.OnPropertyChanged("GamutLuminanceEnabled");
				}
			}
		}

		private bool _GamutSaturationEnabled;
		public bool GamutSaturationEnabled
		{
			get
			{
				return _GamutSaturationEnabled;
			}
			set
			{
				if (_GamutSaturationEnabled != value)
				{
					_GamutSaturationEnabled = value;

					this.OnPropertyChanged("GamutSaturationEnabled");
				}
			}
		}

		private bool _CubeEnabled;
		public bool CubeEnabled
		{
			get
			{
				return _CubeEnabled;
			}
			set
			{
				if (value != _CubeEnabled)
				{
					_CubeEnabled = value;
					this.OnPropertyChanged("CubeEnabled");
				}
			}
		}

		private bool _ColorCheckerEnabled;
		public bool ColorCheckerEnabled
		{
			get
			{
				return _ColorCheckerEnabled;
			}
			set
			{
				if (_ColorCheckerEnabled != value)
				{
					_ColorCheckerEnabled = value;

					this.OnPropertyChanged("ColorCheckerEnabled");
				}
			}
		}

		private bool _UniformityEnabled;
		public bool UniformityEnabled
		{
			get
			{
				return _UniformityEnabled;
			}
			set
			{
				if (value != _UniformityEnabled)
				{
					_UniformityEnabled = value;

					this.OnPropertyChanged("UniformityEnabled");
				}
			}
		}

		private bool _HistoryEnabled;
		public bool HistoryEnabled
		{
			get
			{
				return _HistoryEnabled;
			}
			set
			{
				if (_HistoryEnabled != value)
				{
					_HistoryEnabled = value;

					this.OnPropertyChanged("HistoryEnabled");
				}
			}
		}
	}
}
