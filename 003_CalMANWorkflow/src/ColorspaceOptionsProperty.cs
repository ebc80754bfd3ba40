/*
 * Holds a colorspace options object together with its scope flag and application context. Save and
 * restore are empty, so nothing is persisted through this property.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
	public class ColorspaceOptionsProperty : PropertiesControlVM
	{
		public ColorspaceOptionsProperty( bool isGlobal, IOptions options, CalAppContext mainAppContext)
		{
			IsGlobal = isGlobal;
			MainAppContext = mainAppContext;
			// Read from the context once, here; mainAppContext must not be null.
			ConfigManager = mainAppContext.ConfigManager;

			Options = options;
		}

		public bool IsGlobal
		{
			get;
			private set;
		}

		public CalAppContext MainAppContext
		{
			get;
			private set;
		}

		public ConfigurationManager ConfigManager
		{
			get;
			private set;
		}

		/// <summary>
		/// Registered with null callbacks and a null default, so Options starts as null until the
		/// constructor assigns it.
		/// </summary>
		protected static readonly CalBinding.SimpleDependencyProperty OptionsProperty = CalBinding.SimpleDependencyProperty.Register("Options", typeof(IOptions), typeof(ColorspaceOptionsProperty), null, null, null);
		public IOptions Options
		{
			get { return (IOptions)GetValue(OptionsProperty); }
			set { SetValue(OptionsProperty, value); }
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
		}

		public override void SaveData(ChildWindowSaved saveData)
		{
		}
	}
}
