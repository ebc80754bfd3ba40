#region Using Directives

using System;
using CalAppPlatform;

#endregion Using Directives

namespace Cal.CalIO
{
	/// <summary>
	/// Structure containing all information Needed to make a new instance of
	/// a display IO interface
	/// </summary>
	public struct DisplayInitObject : IDisplayInitObject
	{
		#region Public Properties

		/// <summary>
		/// Display Info for display of this init object (Description, filename,
		/// memory names/ID...)
		/// </summary>
		public DisplayDeviceInfo DisplayInfo;

		IDisplayDeviceInfo IDisplayInitObject.DisplayInfo => DisplayInfo;

		/// <summary>
		/// The uniformity grid of the display's setup (0 when it has none)
		/// </summary>
		public int GridX => DisplayInfo?.Setup?.GridX ?? 0;
		public int GridY => DisplayInfo?.Setup?.GridY ?? 0;

		/// <summary>
		/// Int displays ID number
		/// </summary>
		public int DisplayID { get; private set; }

		/// <summary>
		/// String Display key, Unique identifier for this display (Make, Model)
		/// </summary>
		public readonly string DisplayKey;

		/// <summary>
		/// Flag for whether this device supports the new CalMAN discovery
		/// system.
		/// </summary>
		public bool SupportsCalmanDiscovery;

		/// <summary>
		/// Memories Available on the display
		/// </summary>
		public readonly MemorySetting[] MemoriesAvailable;

		/// <summary>
		/// Supported DataPoints (LUT38,1976)
		/// </summary>
		public readonly DatapointSetDescription[] DataPointsAvailable;

		/// <summary>
		/// Data points Chosen for this device. These require individual interfaces/auto discovery on some displays
		/// Includes CMS Mask as well (CMS | LUT38 ...)
		/// </summary>
		public string Datapoints;

		/// <summary>
		/// Flag for whether the Display requires IR control
		/// </summary>
		public bool IR { get; set; }

		/// <summary>
		/// Flag for whether this is a .Net Plugin device
		/// </summary>
		public bool EXE { get; set; }

		/// <summary>
		/// Flag for whether this is a Serial Port Display
		/// </summary>
		public bool COMM { get; set; }

		/// <summary>
		/// Selected Memory location ID (CAL File 2 = 1, File 3 = 2...)
		/// </summary>
		public int Memory;

		/// <summary>
		/// Flag for whether this is an Addressable Display
		/// </summary>
		public bool Addressable { get; private set; }

		/// <summary>
		/// Dll name (.exe device only)
		/// </summary>
		public string Dll { get; private set; }

		/// <summary>
		/// Flag to determine if the display connection method is over the network socket
		/// </summary>
		public bool Socket { get; set; }

		/// <summary>
		/// Property to store the socket port number of the display
		/// </summary>
		public int SocketPort { get; set; }

		/// <summary>
		/// Comm port number of device
		/// </summary>
		public int CommPort { get; set; }

		/// <summary>
		/// Serial com port group used by Addressable displays
		/// </summary>
		public int CommGroup { get; set; }

		/// <summary>
		/// Serial com port ID used by addressable displays
		/// </summary>
		public int CommID { get; set; }

		/// <summary>
		/// property to store the Ip address of the display
		/// </summary>
		public string IP { get; set; }

		/// <summary>
		/// General notes for display from registry
		/// </summary>
		public string Notes;

		/// <summary>
		/// Registry defined DDC/CI Delay setting
		/// </summary>
		public double Delay;

		/// <summary>
		/// The instance number
		/// </summary>
		public int InstanceNumber { get; set; }

		#endregion Public Properties

		#region Public Constructors

		/// <summary>
		/// Builds the init object from the registry-backed device info. displayInfo must not be
		/// null, because its Value and Setup are read right away and a null would throw here.
		/// </summary>
		public DisplayInitObject(string displayKey, int instanceNumber, DisplayDeviceInfo displayInfo)
			: this()
		{
			#region DisplayInfo Assignment

			this.DisplayInfo = displayInfo;
			this.DisplayID = displayInfo.Value;
			this.DisplayKey = displayKey;
			this.InstanceNumber = instanceNumber;

			this.IR = this.DisplayInfo.Setup.IR;
			this.EXE = this.DisplayInfo.Setup.EXE;
			this.COMM = this.DisplayInfo.Setup.Com;
			this.Socket = displayInfo.Setup.Socket;

			this.SupportsCalmanDiscovery = displayInfo.Setup.SupportsCalmanDiscovery;

			this.Addressable = displayInfo.Setup.Addressable;

			this.MemoriesAvailable = displayInfo.Memories;
			this.DataPointsAvailable = displayInfo.DatapointsOriginal;

			// Memory and Datapoints start empty, so a device that lists no memories or data point
			// sets still ends up with 0 and "".
			this.Memory = 0;
			this.Datapoints = "";

			if (this.MemoriesAvailable != null && this.MemoriesAvailable.Length > 0)
			{
				// The first listed memory is the default selection. For example, memories with IDs
				// 1, 2, 3 give Memory = 1.
				this.Memory = this.MemoriesAvailable[0].MemoryID;
			}

			if (this.DataPointsAvailable != null && this.DataPointsAvailable.Length > 0)
			{
				// The first data point set's mask is the default selection, and it may carry the
				// CMS bits along with the LUT ones.
				this.Datapoints = this.DataPointsAvailable[0].DataPointMask;
			}

			this.Dll = this.DisplayInfo.Dll;

			this.CommPort = 0;
			// Addressable group and ID both start at 1, while CommPort starts at 0 until the
			// caller picks a port.
			this.CommGroup = 1;
			this.CommID = 1;

			this.SocketPort = displayInfo.Setup.Port;
			this.IP = displayInfo.Setup.Address;
			this.Notes = displayInfo.Setup.Notes;
			// The device info is not the source of Delay here; it starts at 0 whatever the
			// registry holds.
			this.Delay = 0;

			#endregion
		}

		/// <summary>
		/// Two objects are equal when key and instance number match and both DisplayInfo values are
		/// null or both are set. The contents of DisplayInfo are never compared.
		/// </summary>
		public static bool operator ==(DisplayInitObject initObject1, DisplayInitObject initObject2)
		{
			if ((initObject1.DisplayKey == initObject2.DisplayKey && initObject1.InstanceNumber == initObject2.InstanceNumber) && ((initObject1.DisplayInfo != null && initObject2.DisplayInfo != null) || (initObject1.DisplayInfo == null && initObject2.DisplayInfo == null)))
			{
				return true;
			}

			return false;
		}

		public static bool operator !=(DisplayInitObject initObject1, DisplayInitObject initObject2)
		{
			return !(initObject1 == initObject2);
		}

		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// The hash uses only the key and instance number, so it stays consistent with ==.
		/// DisplayKey must not be null, or this throws.
		/// </summary>
		public override int GetHashCode()
		{
			return this.DisplayKey.GetHashCode() ^ this.InstanceNumber.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// The exact type check means a boxed DisplayInitObject is the only thing that can
			// compare equal.
			if (obj == null || obj.GetType() != typeof(DisplayInitObject))
			{
				return false;
			}

			return this == (DisplayInitObject)obj;
		}

		/// <summary>
		/// Ordering is by key first, then by instance number. For example, ("A", 3) sorts before
		/// ("B", 1), and ("A", 2) sorts before ("A", 5).
		/// </summary>
		public int CompareTo(DisplayInitObject obj)
		{
			int value = String.Compare(this.DisplayKey, obj.DisplayKey);

			if (value != 0)
			{
				return value;
			}

			// The subtraction is fine for ordinary instance numbers, but values near the int
			// limits would overflow and flip the sign.
			return this.InstanceNumber - obj.InstanceNumber;
		}
		#endregion Public Methods
	}
}
