/*
 * Tracks which chart sub-type is selected from a list fixed at construction, places itself at
 * display order 1, and saves the choice under the SubType key. The setter accepts only members of
 * the list, so the selection stays within it.
 */
using CalAppPlatform;
using System;
using System.Linq;

namespace CalMAN_Workflow
{
	public class SubTypeChartProperty : PropertiesControlVM
	{
		public static readonly string SUBTYPE_KEY = "SubType";

		public ChartSubType[] AvailableSubTypes { get; private set; }
		private ChartSubType _SelectedSubType;

		public ChildWindowBaseVM ChartChildContext { get; private set; }

		/// <summary>
		/// The list must be non-null and non-empty: its first entry seeds the field directly, with
		/// no change notification.
		/// </summary>
		public SubTypeChartProperty(ChartSubType[] availableProperties, ChildWindowSaved restoreData)
		{
			this.DisplayOrder = 1;
			this.AvailableSubTypes = availableProperties;
			this._SelectedSubType = this.AvailableSubTypes[0];

			if (restoreData != null)
			{
				this.RestoreData(restoreData);
			}
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData == null)
			{
				return;
			}

			// A missing entry changes nothing. A value that fails to parse or is not in the list
			// resets the selection to the first entry.
			ChildWindowSavedProperty prop = restoreData.Properties.FindNode(SUBTYPE_KEY);

			if (prop != null)
			{
				ChartSubType newSubType;
				if (AppUtility.EnumTryParse(prop.Value, out newSubType))
				{
					if (this.AvailableSubTypes.Contains(newSubType))
					{
						this.SelectedSubType = newSubType;
					}
					else if (this.AvailableSubTypes.Length > 0)
					{
						this.SelectedSubType = this.AvailableSubTypes[0];
					}
				}
				else if (this.AvailableSubTypes.Length > 0)
				{
					this.SelectedSubType = this.AvailableSubTypes[0];
				}
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			saveData.Properties.Add(new ChildWindowSavedProperty(SUBTYPE_KEY, this.SelectedSubType.ToString()));
		}

		public ChartSubType SelectedSubType
		{
			get
			{
				return this._SelectedSubType;
			}
			set
			{
				// A value outside the list is rejected, yet the notification is still raised
				// whenever the value differs from the current one.
				if (this._SelectedSubType != value)
				{
					if (this.AvailableSubTypes.Contains(value))
					{
						this._SelectedSubType = value;
					}

					this.OnPropertyChanged("SelectedSubType");
				}
			}
		}
	}
}
