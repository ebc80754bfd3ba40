/*
 * Holds a scaling mode chosen from a list fixed at construction, plus a numeric line-height value,
 * and saves both as text. The list never changes after the constructor, so the getters that test
 * membership in it need no change notifications. On restore, each value is set only when its
 * stored text parses; the mode must also be in the list.
 */
using CalAppPlatform;
using System;
using System.Linq;

namespace CalMAN_Workflow
{
	public class ScalingProperty : PropertiesControlVM
	{
		public ScalingTypes[] AvailableScalingTypes { get; private set; }
		private double _MultiLineHeightLike = 30.0;

		/// <summary>
		/// A null or empty list becomes {NoScaling}. A selected type outside the list is ignored,
		/// so SelectedScaling keeps its NoScaling default even when NoScaling is not offered:
		/// {ShrinkToFit} with FixedSize selected still reads NoScaling.
		/// </summary>
		public ScalingProperty(ScalingTypes[] availableTypes, ScalingTypes selectedType)
		{
			if(availableTypes == null || availableTypes.Length == 0)
			{
				availableTypes = new ScalingTypes[] {ScalingTypes.NoScaling};
			}
			AvailableScalingTypes = availableTypes;

			if(AvailableScalingTypes.Contains(selectedType))
			{
				this.SelectedScaling = selectedType;
			}
		}
		
		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData == null)
			{
				return;
			}

			ChildWindowSavedProperty prop;
			ScalingTypes newScaling;
			if (restoreData.Properties.TryFindNode(SCALING_KEY, out prop) && AppUtility.EnumTryParse(prop.Value, out newScaling) && AvailableScalingTypes.Contains(newScaling))
			{
				this.SelectedScaling = newScaling;
			}

			double newLineHeightFit;
			// double.TryParse here and double.ToString in SaveData both use the current culture.
			if(restoreData.Properties.TryFindNode(LINE_FIT_KEY, out prop) && double.TryParse(prop.Value, out newLineHeightFit))
			{
				this.MultiLineHeightLike = newLineHeightFit;
			}
		}
		/// <summary>
		/// Writes nothing when saveData or its Properties collection is null.
		/// </summary>
		public override void SaveData(ChildWindowSaved saveData)
		{
			if (saveData == null)
			{
				return;
			}

			if (saveData.Properties == null)
			{
				return;
			}

			saveData.Properties.AddNode(SCALING_KEY, this.SelectedScaling.ToString());
			saveData.Properties.AddNode(LINE_FIT_KEY, this.MultiLineHeightLike.ToString());
		}

		private const string SCALING_KEY = "SCALING";

		private const string LINE_FIT_KEY = "LINE_HEIGHT_FIT";

		private ScalingTypes _SelectedScaling = ScalingTypes.NoScaling;
		public ScalingTypes SelectedScaling
		{
			get
			{
				return this._SelectedScaling;
			}
			set
			{
				if (this.SelectedScaling != value)
				{
					this._SelectedScaling = value;

					this.OnPropertyChanged("SelectedScaling");
				}
			}
		}

		public double MultiLineHeightLike
		{
			get
			{
				return this._MultiLineHeightLike;
			}
			set
			{
				if (value != _MultiLineHeightLike)
				{
					_MultiLineHeightLike = value;
					this.OnPropertyChanged("MultiLineHeightLike");
				}
			}
		}

		private bool _IsEnabled = false;
		public bool IsEnabled
		{
			get
			{
				return this._IsEnabled;
			}
			set
			{
				if (value != _IsEnabled)
				{
					_IsEnabled = value;
					OnPropertyChanged("IsEnabled");
				}
			}
		}

		public bool ShrinkToFitEnabled
		{
			get
			{
				return AvailableScalingTypes.Contains(ScalingTypes.ShrinkToFit);
			}
		}

		public bool FixedSizeEnabled
		{
			get
			{
				return this.AvailableScalingTypes.Contains(ScalingTypes.FixedSize);
			}
		}

		public bool ShrinkToHeightEnabled
		{
			get
			{
				return this.AvailableScalingTypes.Contains(ScalingTypes.ShrinkToHeight);
			}
		}

		public bool MultiLineShrinkToHeightEnabled
		{
			get
			{
				return this.AvailableScalingTypes.Contains(ScalingTypes.MultiLineShrinkToHeight);
			}
		}

		public bool ShrinkToWidthEnabled
		{
			get
			{
				return this.AvailableScalingTypes.Contains(ScalingTypes.ShrinkToWidth);
			}
		}
	}
}
