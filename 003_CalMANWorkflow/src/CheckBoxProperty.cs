/*
 * Checkbox view-model for one option type. It has two dependency properties: a requested state,
 * false by default, and an enabled state, true by default. EffectiveCheck is true only when both
 * are set, and each change notifies it. Saved keys are built from the enum name, and the static
 * maps supply alternate key names that are tried when the built key is absent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CalBinding;


namespace CalMAN_Workflow
{
	public class CheckBoxProperty : PropertiesControlVM
	{
		/// <summary>
		/// Alternate key names for the requested state, used only when "&lt;Type&gt;_Requested" is
		/// not found.
		/// </summary>
		private static Dictionary<CheckBoxTypes, string> OldSaveLoadValueKeys = new Dictionary<CheckBoxTypes, string>()
		{
			{ CheckBoxTypes.SHOWTITLE, "ShowTitle" },
            { CheckBoxTypes.AUTO_SCALE, "AutoScale" },
			{ CheckBoxTypes.SINGLEPOINT, "SinglePoint" },
			{ CheckBoxTypes.BREAKOUT, "Breakout" },
			{ CheckBoxTypes.BACKGROUND, "Background" },
			{ CheckBoxTypes.BLACKBODY_CURVE, "Blackbody" },
			{ CheckBoxTypes.GAMUT_OUTLINE, "Outline"},
			{ CheckBoxTypes.AUTOZOOM, "AutoZoom"},
			{ CheckBoxTypes.GRIDLINES, "GridLines" },
			{ CheckBoxTypes.INTERACTIVE, "InteractiveRequested" }
		};

		/// <summary>
		/// Alternate enabled key; only INTERACTIVE has one.
		/// </summary>
		private static Dictionary<CheckBoxTypes, string> OldSaveLoadEnabledKeys = new Dictionary<CheckBoxTypes, string>()
		{
			{ CheckBoxTypes.INTERACTIVE, "InteractiveEnabled" }
		};


		public static readonly SimpleDependencyProperty IsRequestedProperty = SimpleDependencyProperty.Register("IsRequested", typeof(bool), typeof(CheckBoxProperty), new PropertyChangedCallback(UpdateEffectiveCheck), null, false);
		public static readonly SimpleDependencyProperty IsBoxEnabledProperty = SimpleDependencyProperty.Register("IsBoxEnabled", typeof(bool), typeof(CheckBoxProperty), new PropertyChangedCallback(UpdateEffectiveCheck), null, true);

		public CheckBoxTypes CheckBoxType { get; private set; }

		public CheckBoxProperty(CheckBoxTypes checkBoxType)
		{
			InitClass(checkBoxType, null);						
		}

		public CheckBoxProperty(CheckBoxTypes checkBoxType, bool initialState)
		{
			InitClass(checkBoxType, null);
			// Applied after InitClass, so it is the value the box starts with.
			IsRequested = initialState;
		}

		public CheckBoxProperty(CheckBoxTypes checkBoxType, ChildWindowSaved restoreData)
		{
			InitClass(checkBoxType, restoreData);
		}

		private void InitClass(CheckBoxTypes checkBoxType, ChildWindowSaved restoreData)
		{
			this.CheckBoxType = checkBoxType;
			this.DisplayName = CalAppPlatform.Localizer.LOC(checkBoxType.ToString());

			// Runs before the PropertyChanged handler is attached, so restoring does not go
			// through UpdateLocalEnabled.
			RestoreData(restoreData);

			this.PropertyChanged += UpdateLocalEnabled;
		}

		private void UpdateLocalEnabled(object sender, PropertyChangedEventArgs e)
		{
			// Raises EffectiveCheck again when the enabled state changes while the box is
			// requested.
			if ((e.PropertyName == "IsBoxEnabled") && IsRequested)
			{
				OnPropertyChanged("EffectiveCheck");
			}
		}


		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData == null)
				return;

			// For example, INTERACTIVE gives "INTERACTIVE_Requested" and "INTERACTIVE_Enabled".
			string checkedKey = this.CheckBoxType + "_Requested";
			string enabledKey = this.CheckBoxType + "_Enabled";

			// The alternate keys are tried only when the requested node is missing entirely. For
			// types absent from a map, the built key is kept for the retry.
			if (!DoRestoreData(restoreData, checkedKey, enabledKey))
			{
				if (OldSaveLoadValueKeys.ContainsKey(this.CheckBoxType))
				{
					checkedKey = OldSaveLoadValueKeys[this.CheckBoxType];
				}

				if (OldSaveLoadEnabledKeys.ContainsKey(this.CheckBoxType))
				{
					enabledKey = OldSaveLoadEnabledKeys[this.CheckBoxType];
				}

				DoRestoreData(restoreData, checkedKey, enabledKey);
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			// Only the requested state is written; IsBoxEnabled is restored when present but not
			// saved here.
			string checkedKey = this.CheckBoxType + "_Requested";
			string enabledKey = this.CheckBoxType + "_Enabled";

			saveData.Properties.Add(new ChildWindowSavedProperty(checkedKey, IsRequested.ToString()));
		}

		private bool DoRestoreData(ChildWindowSaved restoreData, string requestedKey, string enabledKey)
		{
			ChildWindowSavedProperty requested = restoreData.Properties.FindNode(requestedKey);
			if (requested == null)
				return false;
			

			bool requestedValue;
			if (bool.TryParse(requested.Value, out requestedValue))
			{
				IsRequested = requestedValue;
			}

			ChildWindowSavedProperty enabled = restoreData.Properties.FindNode(enabledKey);

			bool enabledValue;
			// The enabled node is optional; if it is missing or unparsable, IsBoxEnabled keeps its
			// current value.
			if (enabled != null && bool.TryParse(enabled.Value, out enabledValue))
			{
				IsBoxEnabled = enabledValue;
			}

			return true;
		}


		private string _DisplayName;
		public string DisplayName
		{
			get
			{
				return _DisplayName;
			}
			set
			{
				if (value != _DisplayName)
				{
					_DisplayName = value;
					OnPropertyChanged("DisplayName");
				}
			}
		}

		public bool IsRequested
		{
			get { return (bool)GetValue(IsRequestedProperty); }
			set { SetValue(IsRequestedProperty, value); }
		}
      
		public bool EffectiveCheck
		{
			get
			{
				// Requested but disabled reads as unchecked, while IsRequested keeps the user's
				// choice.
				return (IsRequested && IsBoxEnabled);
			}
		}

		public bool IsBoxEnabled
		{
			get { return (bool)GetValue(IsBoxEnabledProperty); }
			set {SetValue(IsBoxEnabledProperty, value);}
		}

		/// <summary>
		/// Shared callback for both dependency properties, so a change to either one notifies
		/// EffectiveCheck.
		/// </summary>
		static void UpdateEffectiveCheck(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			CheckBoxProperty checkbox = obj as CheckBoxProperty;
			if (checkbox != null)
			{
				checkbox.OnPropertyChanged("EffectiveCheck");
			}
		}
	}
}
