namespace CalAppPlatform
{
	using System.Linq;

	/// <summary>
	/// Static access to expose Localization interface.
	/// </summary>
	public static class Localizer
	{
		/// <summary>
		/// Gets or sets a value representing a localizer class.
		/// </summary>
		public static ILocalizer LocalizerObj
		{
			// Only this assembly can read the localizer; outside code can only replace it.
			internal get { return _LocalizerObj; }
			set
			{
				// Setting null restores the default pass-through localizer, so LocalizerObj is
				// never null.
				if (value != null)
					_LocalizerObj = value;
				else
					_LocalizerObj = new DefaultLocalizer();
			}
		}

		private static ILocalizer _LocalizerObj = new DefaultLocalizer();

		private class DefaultLocalizer : ILocalizer
		{
			#region ILocalizer Members

			/// <summary>
			/// Localizes the input string.
			/// </summary>
			/// <param name="rawText">The string in its original language.</param>
			/// <returns>Returns a localized string.</returns>
			public string LOC(string rawText)
			{
				return rawText;
			}

			/// <summary>
			/// Gets a localized version of the supplied property name.
			/// </summary>
			/// <param name="rawText">The default string name of the property.
			/// Never localize this value.</param>
			/// <returns>Returns the localized from the supplied name.</returns>
			public string GetDataDisplayName(string rawText)
			{
				return rawText;
			}

			/// <summary>
			/// The default has no brand keys and returns an empty string for every key.
			/// </summary>
			public string GetBrandKey(string key)
			{
				return "";
			}

			public string GetErrorDescription(int errorID)
			{
				// Fallback text is the number only, for example 42 gives "Error 42".
				return "Error " + errorID;
			}
			#endregion
		}

		/// <summary>
		/// Localizes the input string.
		/// </summary>
		/// <param name="rawText">The string in its original language.</param>
		/// <returns>Returns a localized string.</returns>
		public static string LOC(string rawText)
		{
			return LocalizerObj.LOC(rawText);
		}

		/// <summary>
		/// Gets a localized version of the supplied property name.
		/// </summary>
		/// <param name="rawText">The default string name of the property.
		/// Never localize this value.</param>
		/// <returns>Returns the localized from the supplied name.</returns>
		public static string GetDataDisplayName(string rawText)
		{
			return LocalizerObj.GetDataDisplayName(rawText);
		}

		public static string GetBrandKey(string key)
		{
			return LocalizerObj.GetBrandKey(key);
		}

		public static string GetErrorDescription(int errorID)
		{
			return LocalizerObj.GetErrorDescription(errorID);
		}
	}

	/// <summary>
	/// Exposed to customer layers for defining a Localization language pack.
	/// </summary>
	public interface ILocalizer
	{
		/// <summary>
		/// Localizes the input string.
		/// </summary>
		/// <param name="rawText">The string in its original language.</param>
		/// <returns>Returns a localized string.</returns>
		string LOC(string rawText);

		/// <summary>
		/// Gets a localized version of the supplied property name.
		/// </summary>
		/// <param name="rawText">The default string name of the property.
		/// Never localize this value.</param>
		/// <returns>Returns the localized from the supplied name.</returns>
		string GetDataDisplayName(string rawText);

		string GetBrandKey(string key);

		string GetErrorDescription(int errorID);
	}
}
