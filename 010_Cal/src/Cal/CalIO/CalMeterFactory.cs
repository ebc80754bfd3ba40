/*
 * Keeps one CalMeter per MeterInitObject in a shared dictionary guarded by syncRoot, creating
 * meters on demand and disposing them on removal. The first GetMeter caller for a key registers a
 * ManualResetEvent in meterCreationInFlight and builds the meter outside the lock, while later
 * callers for the same key block on that event and then read the stored meter. RemoveMeter closes
 * the RemoveWait gate so new GetMeter calls pause, waits until no creation is pending, then
 * unregisters and disposes the meter before reopening the gate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// Creates and manages lifetime for Meters.
	/// </summary>
	internal static class CalMeterFactory
	{
		public static object syncRoot = new object();
		/// <summary>
		/// Created lazily by either GetMeter overload and null until then, which AttachedMeters
		/// handles by returning an empty array.
		/// </summary>
		private static Dictionary<MeterInitObject, CalMeter> meterDictionary;
		private static Dictionary<MeterInitObject, ManualResetEvent> meterCreationInFlight = new Dictionary<MeterInitObject, ManualResetEvent>();
		/// <summary>
		/// Starts open; RemoveMeter resets it so both GetMeter overloads block at entry until the
		/// removal finishes.
		/// </summary>
		private static ManualResetEvent RemoveWait = new ManualResetEvent(true);

		internal static CalMeter GetMeter(MeterInitObject meterInit)
		{
			RemoveWait.WaitOne();
			lock (syncRoot)
			{
				if (meterDictionary == null)
					meterDictionary = new Dictionary<MeterInitObject, CalMeter>();

				// A key mapped to null counts as absent and falls through to creation.
				if (meterDictionary.ContainsKey(meterInit) && meterDictionary[meterInit] != null)
					return meterDictionary[meterInit];
			}
			bool isCurrentlyCreating = false;
			ManualResetEvent doCreateMeter = null;
			lock (syncRoot)
			{
				// The check and the registration share one lock, so one caller per key becomes the
				// creator and the rest wait on its event.
				if (meterCreationInFlight.Keys.Contains(meterInit))
				{
					doCreateMeter = meterCreationInFlight[meterInit];
					isCurrentlyCreating = true;
				}
				else
				{
					meterCreationInFlight.Add(meterInit, new ManualResetEvent(false));
				}
			}

			if (isCurrentlyCreating)
			{
				// Signalled by the creator once the meter is stored, or once the entry is removed
				// after a failed creation.
				doCreateMeter.WaitOne();
				lock (syncRoot)
				{
					return meterDictionary[meterInit];
				}
			}
			CalMeter newMeter;
			try
			{
				newMeter = new CalMeter(meterInit);
				lock (syncRoot)
				{
					ContextHardwareResponse.GetConnectionStatus(newMeter);
					ManualResetEvent mre = meterCreationInFlight[meterInit];
					meterCreationInFlight.Remove(meterInit);
					meterDictionary[meterInit] = newMeter;
					// Set only after the meter is in meterDictionary, so woken waiters find it
					// there.
					mre.Set();
				}
			}
			catch
			{
				// On failure the in-flight entry is removed and waiters are released, so a later
				// call can try again; the exception still reaches this caller.
				lock (syncRoot)
				{
					ManualResetEvent mre;
					if (meterCreationInFlight.TryGetValue(meterInit, out mre))
					{
						meterCreationInFlight.Remove(meterInit);
						mre.Set();
					}
				}
				throw;
			}

			return newMeter;
		}

		internal static CalMeter GetMeter(Bootstrapper myLoader, int manufacture, string ipAddress)
		{
			RemoveWait.WaitOne();
			lock (syncRoot)
			{
				if (meterDictionary == null)
					meterDictionary = new Dictionary<MeterInitObject, CalMeter>();

				// Finds an existing meter by comparing each key's MeterDeviceInfo.Dll with
				// ipAddress, one entry at a time.
				foreach (KeyValuePair<MeterInitObject, CalMeter> pair in meterDictionary)
				{
					if (pair.Key.MeterDeviceInfo.Dll == ipAddress)
					{
						return pair.Value;
					}
				}
			}

			CalMeter calMeter = null;
			try
			{
				calMeter = new CalMeter(myLoader, manufacture, ipAddress);
			}
			catch (Exception)
			{
				// Construction failures are reported as null here, whereas the other overload
				// rethrows them.
				return null;
			}

			// The key is taken from the new meter itself, since only its constructor builds the
			// init data.
			MeterInitObject myInit = calMeter.InitedFrom;
			lock (syncRoot)
			{
				ContextHardwareResponse.GetConnectionStatus(calMeter);
				meterDictionary[myInit] = calMeter;
			}

			return calMeter;
		}

		public static void RemoveMeter(CalMeter meterToRemove)
		{
			RemoveWait.Reset();
			// Polls every 100 ms until no creation is pending, so a meter is not removed while
			// another thread is still adding one.
			while (meterCreationInFlight.Count > 0)
				Thread.Sleep(100);
			lock (syncRoot)
			{
				foreach (MeterInitObject init in meterDictionary.Keys)
				{
					if (meterDictionary[init] == meterToRemove)
					{
						meterDictionary.Remove(init);
						break;
					}
				}
			}
			meterToRemove.Dispose();
			RemoveWait.Set();
		}

		internal static CalMeter[] AttachedMeters
		{
			get
			{
				lock (syncRoot)
				{
					if (meterDictionary != null)
					{
						// A copy of the values, so callers can iterate without holding syncRoot.
						CalMeter[] attachedMeters = new CalMeter[meterDictionary.Count];
						meterDictionary.Values.CopyTo(attachedMeters, 0);
						return attachedMeters;
					}
					return new CalMeter[0];
				}
			}
		}
	}
}
