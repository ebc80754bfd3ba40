/*
 * Holds a text value and a content name fixed at construction. Only the text is saved and
 * restored, under the TextContent key, and a missing key leaves it unchanged.
 */
namespace CalMAN_Workflow
{
	public class TextContentProperty : PropertiesControlVM
	{
		public string ContentName { get; private set; }
		private string _TextContent;

		public const string CONTENT_KEY = "TextContent";

		public TextContentProperty(string contentName)
		{
			this.ContentName = contentName;
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData != null)
			{
				ChildWindowSavedProperty prop = restoreData.Properties.FindNode(CONTENT_KEY);
				if (prop != null)
				{
					this.TextContent = prop.Value;
				}
			}
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
			saveData.Properties.Add(new ChildWindowSavedProperty(CONTENT_KEY, this.TextContent));
		}

		public string TextContent
		{
			get
			{
				return this._TextContent;
			}
			set
			{
				if (this._TextContent != value)
				{
					this._TextContent = value;
					// CONTENT_KEY equals the property name, so this notification names
					// TextContent.
					this.OnPropertyChanged(CONTENT_KEY);
				}
			}
		}
	}
}
