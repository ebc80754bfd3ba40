/*
 * Holds a standard tooltip and a disabled-state tooltip, and ActiveToolTip picks one of them by
 * UseStandardToolTip. Each text setter notifies ActiveToolTip only when its text is the one
 * picked. A change of UseStandardToolTip notifies ActiveToolTip through SetDisabled. Both texts
 * read as null when empty or whitespace, and both are saved and restored under fixed keys.
 */
using CalBinding;
using System;
using System.ComponentModel;

namespace CalMAN_Workflow
{
	public class ToolTipProperty : PropertiesControlVM
	{
		public const string BUTTON_TOOL_TIP = "BUTTON_TOOL_TIP";
		public const string BUTTON_DISABLED_TOOL_TIP = "BUTTON_DISABLED_TOOL_TIP";

		public ToolTipProperty()
		{
		}

		/// <summary>
		/// Defaults to true, so the standard text is active until this is switched off.
		/// </summary>
		public static readonly SimpleDependencyProperty UseStandardToolTipProperty = SimpleDependencyProperty.Register("UseStandardToolTip", typeof(bool), typeof(ToolTipProperty), new PropertyChangedCallback(SetDisabled), null, true);

		private string _ToolTip;
		private bool _ShowDisabledToolTip = false;
		private string _DisabledToolTip = "";

		/// <summary>
		/// Reports a ToolTip change when a source object announces a change to its Value property.
		/// </summary>
		private void ToolTipSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
			{
				this.OnPropertyChanged("ToolTip");
			}
		}

		/// <summary>
		/// Runs on every change of UseStandardToolTip in either direction. It sets
		/// ShowDisabledToolTip to true and never back to false, then has views re-read
		/// ActiveToolTip.
		/// </summary>
		private static void SetDisabled(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as ToolTipProperty).ShowDisabledToolTip = true;
			(obj as ToolTipProperty).OnPropertyChanged("ActiveToolTip");
		}

		public bool UseStandardToolTip
		{
			get
			{
				return (bool)GetValue(UseStandardToolTipProperty);
			}
			set
			{
				SetValue(UseStandardToolTipProperty, value);
			}
		}

		public string ActiveToolTip
		{
			get
			{
				if (this.UseStandardToolTip)
				{
					return this.ToolTip;
				}
				else
				{
					return this.DisabledToolTip;
				}
			}
		}

		public string ToolTip
		{
			get
			{
				// Empty or whitespace text reads as null; for example, a single space gives null.
				if (String.IsNullOrWhiteSpace(this._ToolTip))
				{
					return null;
				}

				return this._ToolTip;
			}
			set
			{
				if (value != this._ToolTip)
				{
					this._ToolTip = value;
					this.OnPropertyChanged("ToolTip");
					if (this.UseStandardToolTip)
					{
						this.OnPropertyChanged("ActiveToolTip");
					}
				}
			}
		}

		public string DisabledToolTip
		{
			get
			{
				if (String.IsNullOrWhiteSpace(this._DisabledToolTip))
				{
					return null;
				}

				return this._DisabledToolTip;
			}
			set
			{
				if (value != this._DisabledToolTip)
				{
					this._DisabledToolTip = value;
					this.OnPropertyChanged("DisabledToolTip");
					if (!this.UseStandardToolTip)
					{
						this.OnPropertyChanged("ActiveToolTip");
					}
				}
			}
		}

		public bool ShowDisabledToolTip
		{
			get
			{
				return this._ShowDisabledToolTip;
			}
			set
			{
				if (value != this._ShowDisabledToolTip)
				{
					this._ShowDisabledToolTip = value;
					this.OnPropertyChanged("ShowDisabledToolTip");
				}
			}
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData != null)
			{
				ChildWindowSavedProperty standardTool;
				if (restoreData.Properties.TryFindNode(BUTTON_TOOL_TIP, out standardTool))
				{
					this.ToolTip = standardTool.Value;
				}

				ChildWindowSavedProperty disabledTool;
				if (restoreData.Properties.TryFindNode(BUTTON_DISABLED_TOOL_TIP, out disabledTool))
				{
					this.DisabledToolTip = disabledTool.Value;
				}
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			// The getters' null-for-whitespace rule applies here, so whitespace text is stored as
			// null.
			saveData.Properties.Add(new ChildWindowSavedProperty(BUTTON_TOOL_TIP, this.ToolTip));
			saveData.Properties.Add(new ChildWindowSavedProperty(BUTTON_DISABLED_TOOL_TIP, this.DisabledToolTip));
		}
	}
}
