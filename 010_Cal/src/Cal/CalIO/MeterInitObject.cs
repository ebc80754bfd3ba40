/*
 * Value type naming a meter by type ID and serial, used as the key of the meter factory's
 * dictionaries and as a sort key.
 */
using System;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// This structure stores the information to initialize a CalMeter instance
	/// </summary>
	public struct MeterInitObject : IComparable<MeterInitObject>
	{
		public readonly int MeterTypeID;
		public readonly string MeterSerial;
		public MeterDeviceInfo MeterDeviceInfo;
		internal MeterSettingsAndProfiles Profile;

		public MeterInitObject(int newMeterTypeID, string newMeterSerial, MeterDeviceInfo meterInfo)
		{
			MeterTypeID = newMeterTypeID;
			MeterSerial = newMeterSerial;
			MeterDeviceInfo = meterInfo;
			// Profile starts null and takes no part in equality, hashing or ordering.
			Profile = null;
		}

		#region operators
		/// <summary>
		/// Equal when serial and type ID match and both MeterDeviceInfo references are null or both
		/// non-null; the device info contents are not compared.
		/// </summary>
		public static bool operator ==(MeterInitObject initObject1, MeterInitObject initObject2)
		{
			if (initObject1.MeterSerial == initObject2.MeterSerial && initObject1.MeterTypeID == initObject2.MeterTypeID &&
				(((initObject1.MeterDeviceInfo != null) && (initObject2.MeterDeviceInfo != null)) ||
					((initObject1.MeterDeviceInfo == null) && (initObject2.MeterDeviceInfo == null))))
				return true;
			return false;
		}
		public static bool operator !=(MeterInitObject initObject1, MeterInitObject initObject2)
		{
			return !(initObject1 == initObject2);
		}

		/// <summary>
		/// Uses only serial and type ID, which equality requires to match, so equal values hash
		/// alike.
		/// </summary>
		public override int GetHashCode()
		{
			return MeterSerial.GetHashCode() ^ MeterTypeID.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			if ((obj.GetType() == typeof(MeterInitObject)) && (this == (MeterInitObject)obj))
				return true;
			return false;
		}
		#endregion

		#region IComparable<MeterInitObject> Members

		/// <summary>
		/// Orders by type ID, then serial; type 3 against type 5 gives -2 without looking at
		/// serials. MeterDeviceInfo is ignored here, so this can return 0 where == returns false.
		/// </summary>
		public int CompareTo(MeterInitObject obj)
		{
			int compare = this.MeterTypeID - obj.MeterTypeID;
			if (compare != 0)
			{
				return compare;
			}
			return String.Compare(this.MeterSerial, obj.MeterSerial);
		}

		#endregion
	}
}
