/*
 * Holds a text alignment and saves it as the enum name under ALIGNMENT_KEY. A stored value is
 * applied only when the key exists and the name parses. Saving does nothing if the target or its
 * property collection is null.
 */
using CalAppPlatform;

namespace CalMAN_Workflow
{
	public class TextAlignmentProperty : PropertiesControlVM
	{
		public TextAlignmentProperty()
		{
		}

		private const string ALIGNMENT_KEY = "ALIGNMENT_KEY";
		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData == null)
			{
				return;
			}

			ChildWindowSavedProperty prop;
			TextAlignment alignment;
			if (restoreData.Properties.TryFindNode(ALIGNMENT_KEY, out prop) && AppUtility.EnumTryParse(prop.Value, out alignment))
			{
				this.TextAlignment = alignment;
			}
		}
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

			saveData.Properties.AddNode(ALIGNMENT_KEY, this.TextAlignment.ToString());
		}

		/// <summary>
		/// Holds the TextAlignment enum's default value until it is set or restored.
		/// </summary>
		private TextAlignment _TextAlignment;
		public TextAlignment TextAlignment
		{
			get
			{
				return this._TextAlignment;
			}
			set
			{
				if (value != this._TextAlignment)
				{
					this._TextAlignment = value;
					this.OnPropertyChanged("TextAlignment");
				}
			}
		}
	}
}
