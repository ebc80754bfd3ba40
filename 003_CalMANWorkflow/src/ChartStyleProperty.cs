/*
 * Chart-style selector limited to a fixed set of allowed styles. The first allowed style is the
 * default. Restoring falls back to it for unknown or disallowed saved values, and a saved bar
 * style with vertical orientation becomes a column style.
 */
using Cal.CalIO;
using System;
using System.Linq;

namespace CalMAN_Workflow
{
	public class ChartStyleProperty : PropertiesControlVM
	{
		private const string CHARTSTYLE_KEY = "ChartStyle";
		private const string CHARTORIENTATION_KEY = "ChartOrientation";

		public ChartStyle[] AvailableChartStyle { get; private set; }

		public ChartStyleProperty(ChartStyle[] availableProperties)
		{
			ActualConstrutor(availableProperties, null);
		}

		public ChartStyleProperty(ChartStyle[] availableProperties, ChildWindowSaved restoreData)
		{
			ActualConstrutor(availableProperties, restoreData);
		}

		private void ActualConstrutor(ChartStyle[] availableProperties, ChildWindowSaved restoreData)
		{
			this.DisplayOrder = 1;
			AvailableChartStyle = availableProperties;
			// Sets the field directly, so no change notification is raised. The array must be
			// non-empty or this line throws.
			_SelectedChartStyle = AvailableChartStyle[0];

			if (restoreData != null)
			{
				RestoreData(restoreData);
			}
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			ChildWindowSavedProperty chartStyle = restoreData.Properties.FindNode(CHARTSTYLE_KEY);
			if (chartStyle != null)
			{
				try
				{
					// "DEFAULTSTYLE" leaves the current selection untouched.
					if (chartStyle.Value != "DEFAULTSTYLE")
					{
						ChartStyle style = (ChartStyle)Enum.Parse(typeof(ChartStyle), chartStyle.Value);
						if (AvailableChartStyle.Contains(style))
						{
							// Example: saved "BAR" with orientation "Vertical" yields COLUMN. If
							// COLUMN is not allowed, the setter keeps the old value.
							if (style == ChartStyle.BAR)
							{
								ChildWindowSavedProperty orientationProp = restoreData.Properties.FindNode(CHARTORIENTATION_KEY);
								if (orientationProp != null)
								{
									Orientation orientation = (Orientation)Enum.Parse(typeof(Orientation), orientationProp.Value);
									if (orientation == Orientation.Vertical)
									{
										style = ChartStyle.COLUMN;
									}
								}
							}

							SelectedChartStyle = style;
						}
						else if (AvailableChartStyle.Length > 0)
						{
							SelectedChartStyle = AvailableChartStyle[0];
						}
					}
				}
				catch
				{
					if (AvailableChartStyle.Length > 0)
					{
						SelectedChartStyle = AvailableChartStyle[0];
					}
				}
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			// Orientation is not written, so a restored COLUMN is saved back as "COLUMN" directly.
			saveData.Properties.Add(new ChildWindowSavedProperty(CHARTSTYLE_KEY, SelectedChartStyle.ToString() ) );
		}

		private ChartStyle _SelectedChartStyle;
		public ChartStyle SelectedChartStyle
		{
			get
			{
				return _SelectedChartStyle;
			}
			set
			{
				if (_SelectedChartStyle != value)
				{
					// A value outside AvailableChartStyle is ignored, but the change notification
					// is still raised.
					if (AvailableChartStyle.Contains(value))
					{
						_SelectedChartStyle = value;
					}
					OnPropertyChanged("SelectedChartStyle");
				}
			}
		}
	}
}
