namespace CalAppPlatform
{
	public static class DllMessages
	{
		private static object syncRoot = new object();
		/// <summary>
		/// Error values at or above this level are reported as warnings and the report returns
		/// false; lower values are errors and return true.
		/// </summary>
		private static int currentWarningLevel = 1000;

		public static event DllErrorEventHandler DllErrorEncountered;
		public static event DllErrorEventHandler DllWarningEncountered;

		public static bool ReportError(object originator, int errorVal)
		{
			// Reads the warning level under the lock; the synchronous paths run outside the lock
			// while they wait on the UI thread.
			bool isWarning;
			lock (syncRoot) // Noticed deadlock issue when too sync calls are made to clientinterface. Deadlock is due to the DLL Error being thrown across multiple threads.
			{
				isWarning = errorVal >= currentWarningLevel;
			}

			if (isWarning)
			{
				OnWarningSync(originator, new DllErrorEventArgs(errorVal));
				return false;
			}

			OnError(originator, new DllErrorEventArgs(errorVal));
			return true;
		}

		public static bool ReportErrorAsync(object originator, int errorVal)
		{
			lock (syncRoot)
			{
				if (errorVal >= currentWarningLevel)
				{
					OnWarningAsync(originator, new DllErrorEventArgs(errorVal));
					return false;
				}
				else
				{
					OnErrorAsync(originator, new DllErrorEventArgs(errorVal));
					return true;
				}
			}
		}

		/// <summary>
		/// Reports the error as above after logging the text the engine gave with it.
		/// </summary>
		public static bool ReportError(object originator, int errorVal, string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				AppLogger.LogMessage(LoggingCategory.Error, message);
			}
			return ReportError(originator, errorVal);
		}

		static void OnError(object sender, DllErrorEventArgs e)
		{
			// Blocks until the handler has run on the UI thread.
			CalUISync.Instance.DoSendSync_
			(
				(object o) =>
					{
						DllErrorEventHandler handler = DllErrorEncountered;
						if (handler != null)
						{
							handler(sender, e);
						}
					}
			);
		}

		static void OnErrorAsync(object sender, DllErrorEventArgs e)
		{
			CalUISync.Instance.DoPostAsync_
			(	(object o) =>
					{
						DllErrorEventHandler handler = DllErrorEncountered;
						if (handler != null)
						{
							handler(sender, e);
						}
					}
			);
		}

		/// <summary>
		/// Unlike the other three paths, the synchronous warning runs the handler on the calling
		/// thread, not through CalUISync.
		/// </summary>
		static void OnWarningSync(object sender, DllErrorEventArgs e)
		{
			DllErrorEventHandler handler = DllWarningEncountered;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		static void OnWarningAsync(object sender, DllErrorEventArgs e)
		{
			CalUISync.Instance.DoPostAsync_
			(
				(object o) =>
				{
					DllErrorEventHandler handler = DllWarningEncountered;
					if (handler != null)
					{
						handler(sender, e);
					}
				}
			);
		}

		/// <summary>
		/// Sets the minimum Level at which errors will be sent as Warning events.
		/// </summary>
		/// <param name="warningLevel">Error numbers of severity above this level will be native warnngs instead of fatal errors.</param>
		public static void SetErrorLevel(int warningLevel)
		{
			lock (syncRoot)
			{
				currentWarningLevel = warningLevel;
			}
		}
	}
}
