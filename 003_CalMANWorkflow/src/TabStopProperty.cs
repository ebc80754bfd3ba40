/*
 * Holds a tab-stop flag and a tab index, which default to true and 50, and saves both as text
 * under two fixed keys. Restoring reads each key on its own and applies it only when the text
 * parses as a bool or an int. A missing or malformed entry keeps the current value without
 * affecting the other.
 */
namespace CalMAN_Workflow
{
	public class TabStopProperty : PropertiesControlVM
	{
		private readonly string IsTabStopKey = "IsTabStopKey";
		private readonly string TabIdexKey = "TabIdexKey";

		private bool _IsTabStop = true;
		private int _TabIndex = 50;
		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData == null)
				return;
			ChildWindowSavedProperty prop;
			bool isTabStop;
			if(restoreData.Properties.TryFindNode(IsTabStopKey, out prop) && bool.TryParse(prop.Value, out isTabStop))
			{
				this.IsTabStop = isTabStop;
			}

			int tabIndex;
			if(restoreData.Properties.TryFindNode(TabIdexKey, out prop) && int.TryParse(prop.Value, out tabIndex))
			{
				this.TabIndex = tabIndex;
			}
		}

		/// <summary>
		/// bool and int ToString write the forms that bool.TryParse and int.TryParse read back in
		/// RestoreData.
		/// </summary>
		public override void SaveData(ChildWindowSaved saveData)
		{
			saveData.Properties.Add(new ChildWindowSavedProperty(IsTabStopKey, this.IsTabStop.ToString()));
			saveData.Properties.Add(new ChildWindowSavedProperty(TabIdexKey, this.TabIndex.ToString()));
		}

		public bool IsTabStop
		{
			get
			{
				return _IsTabStop;
			}
			set
			{
				if (value != _IsTabStop)
				{
					_IsTabStop = value;
					this.OnPropertyChanged("IsTabStop");
				}
			}
		}

		public int TabIndex
		{
			get
			{
				return this._TabIndex;
			}
			set
			{
				if (value != _TabIndex)
				{
					_TabIndex = value;
					this.OnPropertyChanged("TabIndex");
				}
			}
		}
	}
}
