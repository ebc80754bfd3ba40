/*
 * Holds a title at display order 0 and saves it under the ChartTitle key. ToString returns the
 * title, so the object reads as its title wherever it is turned into text.
 */
namespace CalMAN_Workflow
{
	public class TitleProperty : PropertiesControlVM
	{
		public const string TitleProp_Key = "ChartTitle";

		public TitleProperty()
		{
			this.DisplayOrder = 0;
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData != null)
			{
				ChildWindowSavedProperty titleProp = restoreData.Properties.FindNode(TitleProp_Key);
				if (titleProp != null)
				{
					this.Title = titleProp.Value;
				}
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			saveData.Properties.Add(new ChildWindowSavedProperty(TitleProp_Key, this.Title));
		}

		private string _Title;
		public string Title
		{
			get
			{
				return this._Title;
			}
			set
			{
				if (this._Title != value)
				{
					this._Title = value;
					this.OnPropertyChanged("Title");
				}
			}
		}

		/// <summary>
		/// Returns null while no title has been set or restored.
		/// </summary>
		public override string ToString()
		{
			return this.Title;
		}
	}
}
