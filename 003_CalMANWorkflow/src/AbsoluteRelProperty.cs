/*
 * Holds a relative-or-absolute chart reference choice for a properties panel, stored as a named
 * property in saved window data. The constructor sets the default and then restores from saved
 * data if any is given. Saving writes the enum name, and restoring parses it back.
 */
using System;
using System.Linq;

namespace CalMAN_Workflow
{
	public class AbsoluteRelProperty : PropertiesControlVM
	{
		const string CHARTREFERENCE_KEY = "ChartReference";

		public Reference[] AvailableRefTypes { get; private set; }

		Reference _SelectedRefType;

		public AbsoluteRelProperty (ChildWindowSaved restoreData)
		{
			DisplayOrder = 4;
			AvailableRefTypes = new[]{ Reference.Relative, Reference.Absolute };
			// Defaults to Relative, which stays in place when no saved ChartReference node is
			// found.
			_SelectedRefType = AvailableRefTypes[0];

			if (restoreData != null) {
				RestoreData (restoreData);
			}
		}

		public override void RestoreData (ChildWindowSaved restoreData)
		{
			if (restoreData == null) {
				return;
			}

			var chartReference = restoreData.Properties.FindNode (CHARTREFERENCE_KEY);
			if (chartReference != null) {
				try {
					// Enum.Parse throws on unknown names; the catch then falls back to the first
					// available type.
					var settingSelect = (Reference)Enum.Parse (typeof(Reference), chartReference.Value);
					if (AvailableRefTypes.Contains (settingSelect)) {
						SelectedRefType = settingSelect;
					} else if (AvailableRefTypes.Length != 0) {
						SelectedRefType = AvailableRefTypes [0];
					}

				} catch {
					if (AvailableRefTypes.Length != 0) {
						SelectedRefType = AvailableRefTypes [0];
					}
				}
			}
		}

		public override void SaveData (ChildWindowSaved saveData)
		{
			var chartReference = new ChildWindowSavedProperty (CHARTREFERENCE_KEY, SelectedRefType.ToString ());
			saveData.Properties.Add (chartReference);
		}

		public  Reference SelectedRefType {
			get {
				return _SelectedRefType;
			}
			set {
				// Raises the change notification only when the value actually differs.
				if (_SelectedRefType != value) {
					_SelectedRefType = value;
					OnPropertyChanged ("SelectedRefType");
				}
			}
		}
	}
}
