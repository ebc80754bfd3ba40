/*
 * View model for a calibration wizard: it keeps a working copy of the selected monitor profile's
 * calibration targets and exposes it to the UI as brightness, gamut and gamma selections, each
 * with a localized description. Picking a profile, directly or when the monitor observer reports a
 * new current monitor, rebuilds Targets, and the Targets setter moves the change subscription to
 * the new object. Changes raised by Targets are turned into change notices for the properties that
 * depend on them. StartCalSession resets the profile and chooses the first wizard step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;

using CalAppPlatform;
using ClientPlatform;
using WorkstationUI_Model;
using WorkstationUI_WPF;
using XmlDB;
using Cal.CalIO;

namespace WorkstationUI_WPF
	{
	public partial class CalibrateWizardWindowVM : INotifyPropertyChanged
		{
		// Departure from the naming convention normally observed, but the value contained here
		// is so often referenced in the platform in several places, it will be the default accessor:
		public WorkstationMainContext				Platform					{ get; private set; }
		public MonitorObserverBase					MonObserver					{ get; private set; }
		public Dictionary<String, GamutPrimarySet>	AvailableGamuts				{ get; private set; }
		public Dictionary<String, WhitePointTargets>AvailableWhitePoints		{ get; private set; }
		public Dictionary<String, IGammaFormula>	AvailableGamma				{ get; private set; }
		/// <summary>
		/// Index 5 backs the "gamma_Custom" entry, so choosing Custom starts from an exponent of
		/// 2.2.
		/// </summary>
		IGammaFormula[] gammasAvail = new IGammaFormula[] 
			{new GammaPower(){Exponent=2.2}, new GammaPower(){Exponent=2.4}, new GammaPower(){Exponent=2.6}, new Gamma_sRGB(), new Gamma_ITU1886(), new GammaPower(){Exponent=2.2}};
		public CalibrateWizardWindowVM (WorkstationMainContext platform)
			{
			this.Platform = platform;
			MonObserver = Platform.WSC_BootStrapper.MonitorObserver;
			MonObserver.PropertyChanged += MonObserver_PropertyChanged;
			CurrentStep = WizardSteps.Step0;
			// Keys are localized display strings, and the selection properties look entries up by
			// the same Localizer.LOC results. sRGB and BT.709 share one primary set and are told
			// apart only by Targets.Intent. The native entry's value is null.
			AvailableGamuts = new Dictionary<String, GamutPrimarySet>();
			AvailableGamuts.Add(Localizer.LOC("sRGB"), GamutPrimarySet.Rec709_sRGB);
			AvailableGamuts.Add(Localizer.LOC("AdobeRGB"), GamutPrimarySet.Adobe);
			AvailableGamuts.Add(Localizer.LOC("BT.709"), GamutPrimarySet.Rec709_sRGB);
			AvailableGamuts.Add(Localizer.LOC("DCI P3"), GamutPrimarySet.DCI_P3);
			AvailableGamuts.Add(Localizer.LOC("Gamut_Native"), null);
			AvailableGamuts.Add(Localizer.LOC("Custom"), GamutPrimarySet.Custom);

			AvailableWhitePoints = new Dictionary<string, WhitePointTargets>();
			AvailableWhitePoints.Add(Localizer.LOC("D50"), WhitePointTargets.D50);
			AvailableWhitePoints.Add(Localizer.LOC("D55"), WhitePointTargets.D55);
			AvailableWhitePoints.Add(Localizer.LOC("D65"), WhitePointTargets.D65);
			AvailableWhitePoints.Add(Localizer.LOC("DCI_White"), WhitePointTargets.D_Cinema);
			AvailableWhitePoints.Add(Localizer.LOC("Custom_White"), WhitePointTargets.Custom);

			AvailableGamma = new Dictionary<string, IGammaFormula>();
			AvailableGamma.Add(Localizer.LOC("gamma_22"),		gammasAvail[0]);
			AvailableGamma.Add(Localizer.LOC("gamma_24"),		gammasAvail[1]);
			AvailableGamma.Add(Localizer.LOC("gamma_26"),		gammasAvail[2]);
			AvailableGamma.Add(Localizer.LOC("gamma_sRGB"),		gammasAvail[3]);
			AvailableGamma.Add(Localizer.LOC("gamma_BT1886"),	gammasAvail[4]);
			AvailableGamma.Add(Localizer.LOC("gamma_Custom"),	gammasAvail[5]);
			}


		/// <summary>
		/// When the current monitor changes, its current profile is selected, which rebuilds
		/// Targets from that profile.
		/// </summary>
		void MonObserver_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
			if (e?.PropertyName == "CurrentMonitor")
				SelectedProfile = MonObserver.CurrentMonitor.CurrentProfile;
			}

		// =========================================================================================================

		#region "I/O Initialization and Membership"

		// a departure from the normal naming convention but it is so often referenced this way it can be thought of as the default
		public WorkstationSettings AppSettings { get { return WorkstationMainContext.AppSettings;  } }
		#endregion

		#region Steps

		WizardSteps _CurrentStep;

		public WizardSteps CurrentStep
			{
			get { return _CurrentStep; }
			set
				{
				if (value != _CurrentStep)
					{
					// The step being left is kept in LastStep before the new one is stored.
					LastStep = _CurrentStep;
					_CurrentStep = value;
					this.OnPropertyChanged("CurrentStep");
					}
				}
			}

		WizardSteps _LastStep;

		public WizardSteps LastStep
			{
			get { return _LastStep; }
			set
				{
				if (value != _LastStep)
					{
					_LastStep = value;
					this.OnPropertyChanged("LastStep");
					}
				}
			}

		ICalibrationTargetSet _Targets;

		public ICalibrationTargetSet Targets
			{
			get { return _Targets; }
			private set
				{
				if (value != _Targets)
					{
					// The handler moves from the old target set to the new one, so only the
					// current set drives notices.
					if (_Targets != null)
						_Targets.PropertyChanged -= _Targets_PropertyChanged;
					_Targets = value;
					if (_Targets != null)
						_Targets.PropertyChanged += _Targets_PropertyChanged;
					// Every property computed from Targets is raised, because replacing the whole
					// set can change any of them.
					this.OnPropertyChanged("Targets");
					this.OnPropertyChanged("BrightnessTarget");
					this.OnPropertyChanged("ColorTargetDescription");
					this.OnPropertyChanged("SelectedGamma");
					this.OnPropertyChanged("SelectedGamut");
					this.OnPropertyChanged("GammaDescription");
					this.OnPropertyChanged("IsCustomGamma");
					}
				}
			}

		public String ColorTargetDescription
			{
			get 
				{ 
				String retVal = "";
				if (Targets != null)
					if (Targets.UseNativeGamut)
						retVal = Localizer.LOC("Natives4Desc");
					else if (Targets.GamutTarget.GamutType == GamutPrimaryTypes.Rec709_sRGB)
						if (Targets.Intent == CalibrationIntent.BroadcastSDR || Targets.Intent == CalibrationIntent.BroadcastHDR)
							retVal = Localizer.LOC("Rec709_s4Desc");
						else
							retVal = Localizer.LOC("sRGB_s4Desc");
					else
						retVal = Localizer.LOC(Targets.GamutTarget.GamutType + "s4Desc");
				return retVal; 
				}
			}

		public String GammaDescription
			{
			get 
				{
				String retVal = "";
				if (Targets != null)
					if (Targets.EOTF != GammaFormulas.PowerFunction)
						retVal = Localizer.LOC("eotf_" + Targets.EOTF + "s4Desc");
					else if (Targets.Gamma == 2.2)
						retVal = Localizer.LOC("eotf_gamma22s4Desc");
					else if (Targets.Gamma == 2.6)
						retVal = Localizer.LOC("eotf_gamma26s4Desc");
					else
						retVal = Localizer.LOC("eotf_gammaCust4Desc").Replace("{0}", Targets.Gamma.ToString("0.##"));
				return retVal;
				}
			}

		/// <summary>
		/// Translates target-set property names into the view-model properties that depend on them.
		/// </summary>
		private void _Targets_PropertyChanged (object sender, PropertyChangedEventArgs e)
			{
			switch (e.PropertyName)
				{
				case "TargetNits":
					this.OnPropertyChanged("BrightnessTarget");
					break;

				case "Intent":
				case "UseNativeGamut":
				case "GamutTarget":
					this.OnPropertyChanged("ColorTargetDescription");
					this.OnPropertyChanged("SelectedGamut");
					break;

				case "EOTF":
				case "Gamma":
					this.OnPropertyChanged("GammaDescription");
					this.OnPropertyChanged("SelectedGamma");
					break;
				}
			}

		IMonitorProfileDBStore _SelectedProfile;

		public IMonitorProfileDBStore SelectedProfile
			{
			get 
				{
				return _SelectedProfile;
				}
			set
				{
				if (_SelectedProfile != value)
					{
					_SelectedProfile = value;
					if (value != null)
						{
						// The wizard edits a new XML_CalibrationSet filled from the profile's
						// targets and tagged with its ProfileID.
						XML_CalibrationSet clone = new XML_CalibrationSet();
						clone.CopyTargetsFrom(value.CurrentProfileTargets);
						clone.ProfileID = value.ProfileID;
						this.Targets = clone;
						// The profile must belong to the current monitor, otherwise an
						// ArgumentOutOfRangeException is thrown after Targets has already been
						// replaced.
						if (!MonObserver.CurrentMonitor.Profiles.Contains (value))
							throw new ArgumentOutOfRangeException("SelectedProfile", "The value is not a current profile for the selected monitor.");
						}
					OnPropertyChanged("SelectedProfile");
					}
				}
			}

		public BrightnessTargets BrightnessTarget
			{
			get 
				{
				if (Targets != null)
					{
					// Any nit value at or above the factory maximum is reported as Nits300; lower
					// values are cast straight to the enum, so 120 nits becomes
					// (BrightnessTargets)120.
					if (Targets.TargetNits >= (double)WorkstationMainContext.FactoryCalData.MaxCalibratedNits)
						return BrightnessTargets.Nits300;
					else
						return (BrightnessTargets)Targets.TargetNits;
					}
				else
					return 0;
				}
			set
				{
				// Zero is ignored, and requests at or above the factory maximum are clamped to
				// that maximum.
				if (Targets != null && value != 0)
					{
					if ((int)value >= WorkstationMainContext.FactoryCalData.MaxCalibratedNits)
						Targets.TargetNits = WorkstationMainContext.FactoryCalData.MaxCalibratedNits;
					else
						Targets.TargetNits = (double)value;
					}
				}
			}

		public KeyValuePair<String, GamutPrimarySet> SelectedGamut
			{
			get 
				{
				if (Targets != null)
					if (Targets.UseNativeGamut)
						return AvailableGamuts.First(pair => pair.Key == Localizer.LOC("Gamut_Native"));
					else
						if (Targets.GamutTarget.GamutType == GamutPrimaryTypes.Rec709_sRGB)
						{
						if (Targets.Intent == CalibrationIntent.BroadcastSDR || Targets.Intent == CalibrationIntent.BroadcastHDR)
							return AvailableGamuts.First(pair => pair.Key == Localizer.LOC("BT.709"));
						else
							return AvailableGamuts.First(pair => pair.Key == Localizer.LOC("sRGB"));
						}
						else
							return AvailableGamuts.First(pair => pair.Value?.GamutType == Targets.GamutTarget.GamutType);
				else
					return AvailableGamuts.First();
				}
			set
				{
				if (Targets != null)
					{
					// A null value is the native entry and only sets UseNativeGamut, leaving the
					// gamut and intent as they were.
					if (value.Value == null)
						Targets.UseNativeGamut = true;
					else
						{
						Targets.UseNativeGamut = false;
						Targets.GamutTarget = value.Value;
						// Each named entry also sets a matching intent; "Custom" changes the
						// primaries but keeps the current intent.
						if (value.Key == Localizer.LOC("sRGB"))
							Targets.Intent = CalibrationIntent.Custom;
						else if (value.Key == Localizer.LOC("AdobeRGB"))
							Targets.Intent = CalibrationIntent.Adobe;
						else if (value.Key == Localizer.LOC("BT.709"))
							Targets.Intent = CalibrationIntent.BroadcastSDR;
						else if (value.Key == Localizer.LOC("DCI P3"))
							Targets.Intent = CalibrationIntent.DCI_P3;
						}
					}
				}
			}

		public KeyValuePair<String, IGammaFormula> SelectedGamma
			{
			get
				{
				if (Targets != null)
					switch (Targets.EOTF)
						{
						case GammaFormulas.sRGB_OETF:
							return AvailableGamma.First(gamma => gamma.Key == Localizer.LOC("gamma_sRGB"));
						case GammaFormulas.ITU_BT1886:
							return AvailableGamma.First(gamma => gamma.Key == Localizer.LOC("gamma_BT1886"));
						case GammaFormulas.PowerFunction:
							// Rounding to two places lets, for example, 2.199 match the 2.2 entry.
							double Exp = Math.Round(Targets.Gamma, 2);
							if (Exp.AlmostEqual(2.2))
								return AvailableGamma.First(gamma => gamma.Key == Localizer.LOC("gamma_22"));
							else if (Exp.AlmostEqual(2.4))
								return AvailableGamma.First(gamma => gamma.Key == Localizer.LOC("gamma_24"));
							else if (Exp.AlmostEqual(2.6))
								return AvailableGamma.First(gamma => gamma.Key == Localizer.LOC("gamma_26"));
							// Reading this property also sets IsCustomGamma when the exponent
							// matches none of the listed ones, such as 2.35.
							IsCustomGamma = true;
							return AvailableGamma.First(gamma => gamma.Key == Localizer.LOC("gamma_Custom"));
						}
				// With no targets the first entry, gamma 2.2, is returned.
				return AvailableGamma.First();
				}
			set
				{
				if (Targets != null)
					{
					Targets.EOTF = value.Value.GammaFormulaType;
					// Only formulas with an exponent write Gamma; sRGB and BT.1886 leave the
					// stored exponent unchanged.
					if (value.Value is IGammaExponent)
						Targets.Gamma = (value.Value as IGammaExponent).Exponent;
					IsCustomGamma = (value.Key == Localizer.LOC("gamma_Custom"));
					}
				}
			}

		bool _IsCustomGamma;
		
		public bool IsCustomGamma
			{
			get { return _IsCustomGamma; }
			set
				{
				if (value != _IsCustomGamma)
					{
					_IsCustomGamma = value;
					OnPropertyChanged("IsCustomGamma");
					}
				}
			}

		bool _IsFindingMeter;

		public bool IsFindingMeter
			{
			get { return _IsFindingMeter; }
			set
				{
				if (value != _IsFindingMeter)
					{
					_IsFindingMeter = value;
					OnPropertyChanged("IsFindingMeter");
					}
				}
			}

		#endregion

		#region UI Support

		/// <summary>
		/// Each session starts again from the current monitor's current profile.
		/// </summary>
		public void StartCalSession()
			{
			SelectedProfile = MonObserver.CurrentMonitor.CurrentProfile;
			// Monitor selection is offered only outside internal builds when there is more than
			// one monitor.
			if (WorkstationFeatures.InternalOnly)
				CurrentStep = WizardSteps.Step0;
			else if (MonObserver.AvailableMonitors.Count > 1)
				CurrentStep = WizardSteps.Monitor;
			else
				CurrentStep = WizardSteps.Step0;
			// Expert mode replaces the chosen step only when it is not Step0, so with two monitors
			// and UseExpert set the wizard opens at Expert.
			if (AppSettings.UseExpert && CurrentStep != WizardSteps.Step0)
				CurrentStep = WizardSteps.Expert;
			}
		#endregion


		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged (string propertyName)
			{
			if (PropertyChanged != null)
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
			}
		#endregion
		}
	}
