using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// Creates and disposes Displays.
	/// </summary>
	internal static class CalDisplayFactory
	{
		public static object syncRoot = new object();
		private static Dictionary<DisplayInitObject, CalDisplay> displayDictionary = new Dictionary<DisplayInitObject, CalDisplay>();

		/// <summary>
		/// Gets an initialized Display instance. If a Display instance matches the parameters, it
		/// is found in the internal dictionary. If an appropriate Display instance doesn't already exist,
		/// it will be created using the DisplayInitObject parameter.
		/// </summary>
		/// <param name="displayInit">The information to use to create the Display</param>
		/// <param name="isDevLicense">True if development license mode</param>
		internal static CalDisplay AddOrFindDisplay(DisplayInitObject displayInit, bool isDevLicense)
		{
			// Lock here to avoid a race condition of more than one Display being created

			CalDisplay calDisplay;
			// Lookup, creation and insertion share one lock, so two callers with equal keys never
			// both build a display.
			lock (syncRoot)
			{
				if (displayDictionary.ContainsKey(displayInit))
				{
					calDisplay = displayDictionary[displayInit];
				}
				else
				{
					try
					{
						calDisplay = new CalDisplay(displayInit, isDevLicense);
						// The display is cached only after this status query returns. If
						// construction or the query throws, nothing is cached, the exception is
						// logged and null is returned.
						ContextHardwareResponse.GetConnectionStatus(calDisplay);

						// store it
						displayDictionary[displayInit] = calDisplay;
					}
					catch (Exception e)
					{
						AppLogger.WriteExceptionMessage(e);
						return null;
					}
				}
			}
			return calDisplay;
		}

		/// <summary>
		/// Finds an existing Display that matches the displayInit. If no existing
		/// Display matches the displayInit, null is returned.
		/// </summary>
		internal static CalDisplay FindAddedDisplay(DisplayInitObject displayInit)
		{
			lock (syncRoot)
			{
				if (displayDictionary.ContainsKey(displayInit))
				{
					return displayDictionary[displayInit];
				}

				return null;
			}
		}

		/// <summary>
		/// Removes a Display from the displayDictionary for disposal.
		/// </summary>
		internal static void RemoveDisplay(CalDisplay displayToRemove)
		{
			// Removing it from the dictionary, and disposing it have to be in lock statements
			lock (syncRoot)
			{
				//	Find the key. We don't have it in a simple lookup format.
				foreach (DisplayInitObject myInit in displayDictionary.Keys)
				{
					// Values are compared by reference. Breaking right after Remove avoids
					// continuing to enumerate a dictionary that has just changed.
					if (displayDictionary[myInit] == displayToRemove)
					{
						displayDictionary.Remove(myInit);
						break;
					}
				}

				// Disposal happens even when the display was not found in the dictionary.
				displayToRemove.Dispose();
			}
		}
	}
}
