/*
 * Process-wide holder of the UI SynchronizationContext that callbacks are marshalled to.
 * DoPostAsync_ queues work without waiting, while DoSendSync_ waits for the callback to finish.
 * Until UISync is set, neither reaches a UI thread: posting starts callbacks on a thread-pool
 * thread and sending runs them on the caller.
 */
namespace CalAppPlatform
{
	using System;
	using System.Threading;

	public class CalUISync
	{
		private static CalUISync _CalUISync = null;
		private static object singletonLock = new Object();
		private SynchronizationContext mySync = null;
		private int OnUIThreadCount = 0;
		private int OnBGThreadCount = 0;

		private CalUISync()
		{ }

		public static CalUISync Instance
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the instance exists,
				// and the inner one stops two racing threads from each creating one.
				if (_CalUISync == null)
				{
					lock (singletonLock)
					{
						if (_CalUISync == null)
						{
							_CalUISync = new CalUISync();
						}
					}
				}
				return _CalUISync;
			}
		}

		public System.Threading.SynchronizationContext UISync
		{
			get { return this.mySync; }
			set { this.mySync = value; }
		}

		public void DoPostAsync_(SendOrPostCallback d)
		{
			DoPostAsync_(d, null);
		}

		public void DoPostAsync_(SendOrPostCallback d, object stateObject)
		{
			if (d != null)
			{
				if (this.mySync == null)
				{
					// With no context, the callback is started on a thread-pool thread instead of
					// being posted.
					d.BeginInvoke(stateObject, null, null);
				}
				else
				{
					this.mySync.Post(d, stateObject);
				}
			}
		}

		public void DoSendSync_(SendOrPostCallback d)
		{
			DoSendSync_(d, null);
		}

		public void DoSendSync_(SendOrPostCallback d, object stateObject)
		{
			if (d != null)
			{
				// Runs inline when there is no context or the caller is already on it; otherwise
				// Send blocks until the context has run the callback.
				if (OnUIThreadOrSyncNull())
				{
					d.Invoke(stateObject);
				}
				else
				{
					this.mySync.Send(d, stateObject);
				}
			}
		}

		/// <summary>
		/// The current thread counts as the UI thread only when its SynchronizationContext is
		/// UISync.
		/// </summary>
		private bool OnUIThreadOrSyncNull()
		{
			bool onUIThreadNull = true;
			if (mySync != null)
			{
				if (SynchronizationContext.Current != mySync)
				{
					OnBGThreadCount++;
					onUIThreadNull = false;
				}
				else
				{
					OnUIThreadCount++;
					onUIThreadNull = true;
				}
			}
			else
			{
				OnUIThreadCount++;
				onUIThreadNull = true;
			}
			return onUIThreadNull;
		}
	}
}
