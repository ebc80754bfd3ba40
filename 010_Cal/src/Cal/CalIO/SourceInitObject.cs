#region Using Directives
using System;
using CalAppPlatform;

#endregion Using Directives

namespace Cal.CalIO
{
	/// <summary>
	/// Structure containing all information Needed to make a new instance of
	/// a source IO interface
	/// </summary>
	public struct SourceInitObject : IComparable<SourceInitObject>, ISourceHardwareInit
	{
		#region Public Properties

		/// <summary>
		/// Device info for this source
		/// </summary>
		public SourceDeviceInfo SourceInfo { get; set; }

		/// <summary>
		/// Unique key for this source. (Make + Model)
		/// </summary>
		public string SourceKey { get; private set; }

		/// <summary>
		/// Path taken from the source device info
		/// </summary>
		public string Path { get; private set; }

		/// <summary>
		/// Flag for whether this device has DVD controls
		/// </summary>
		public bool DVD { get; private set; }

		/// <summary>
		/// Flag for whether this device has IR controls
		/// </summary>
		public bool IR { get; private set; }

		/// <summary>
		/// Flag for whether this device has a .NET Plugin
		/// </summary>
		public bool EXE { get; private set; }

		/// <summary>
		/// Flag for whether this device supports Serial Port communication
		/// </summary>
		public bool COMM { get; private set; }

		/// <summary>
		/// Flag for whether this device is addressable (Daisy Chain Serial Port)
		/// </summary>
		public bool Addressable { get; private set; }

		/// <summary>
		/// Flag to determine if the source connection method is over the network socket
		/// </summary>
		public bool Socket { get; private set; }

		/// <summary>
		/// Flag for whether this device supports the new CalMAN discovery system
		/// </summary>
		public bool SupportsCalmanDiscovery { get; private set; }

		/// <summary>
		/// Dll name (.exe device only)
		/// </summary>
		public string Dll { get; private set; }
		/// <summary>
		/// Property to store the socket port number of the source
		/// </summary>
		public int SocketPort { get; set; }

		/// <summary>
		/// Serial com port number of device
		/// </summary>
		public int CommPort { get; set; }

		/// <summary>
		/// Serial com port group used by Addressable sources
		/// </summary>
		public int CommGroup { get; set; }

		/// <summary>
		/// Serial com port id used by addressable sources
		/// </summary>
		public int CommID { get; set; }
		/// <summary>
		/// property to store the Ip address of the source
		/// </summary>
		public string IP { get; set; }
		/// <summary>
		/// programmed delay after issuing the display change commands
		/// </summary>
		public double Delay { get; set; }

		/// <summary>
		/// Int sources ID number
		/// </summary>
		public int HadwareID
		{
			get { return this.SourceInfo.Value; }
		}
		/// <summary>
		/// The instance number
		/// </summary>
		public int InstanceNumber { get; set; }
		
		#endregion Public Properties

		#region Public Constructors

		/// <summary>
		/// sourceInfo must not be null, because Setup is read right away.
		/// </summary>
		public SourceInitObject(string sourceKey, int instanceNumber, SourceDeviceInfo sourceInfo)
			: this()
		{
			this.SourceInfo = sourceInfo;
			this.SourceKey = sourceKey;
			this.InstanceNumber = instanceNumber;
			bool tempBool;

			// Setup keeps DVD, IR, Exe and Addressable as text. A value that does not parse as
			// "true" or "false" leaves the flag at false from this().
			if(Boolean.TryParse(sourceInfo.Setup.DVD, out tempBool))
			{
				this.DVD = tempBool;
			}

			if(Boolean.TryParse(sourceInfo.Setup.IR, out tempBool))
			{
				this.IR = tempBool;
			}

			if(Boolean.TryParse(sourceInfo.Setup.Exe, out tempBool))
			{
				this.EXE = tempBool;
			}

			if(Boolean.TryParse(sourceInfo.Setup.Addressable, out tempBool))
			{
				this.Addressable = tempBool;
			}
			
			this.COMM = sourceInfo.Setup.Comm;

			this.CommGroup = 1;
			this.CommID = 1;

			// Convert.ToBoolean treats null as false, but any other text that is not "true" or
			// "false" throws a FormatException.
			this.Socket = Convert.ToBoolean(sourceInfo.Setup.Socket, System.Globalization.CultureInfo.InvariantCulture);

			this.SupportsCalmanDiscovery = sourceInfo.Setup.SupportsCalmanDiscovery;

			this.Dll = sourceInfo.Dll;
			this.Path = sourceInfo.Path;
			this.CommPort = 0;
			// A blank or missing port gives 0. Any other value must be a whole number, or
			// Convert.ToInt32 throws.
			if (!string.IsNullOrWhiteSpace(sourceInfo.Setup.Port))
			{
				this.SocketPort = Convert.ToInt32(sourceInfo.Setup.Port, System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				this.SocketPort = 0;
			}

			this.IP = sourceInfo.Setup.Address;
			// The delay is parsed with en-US number format, so "0.5" means half and a comma
			// decimal throws. A null value gives 0.
			this.Delay =  Convert.ToDouble(sourceInfo.Setup.Delay, System.Globalization.CultureInfo.GetCultureInfo("en-US").NumberFormat);
			// UserDefaults is set outside the constructor, so it starts out null.
			this.UserDefaults = null;
		}

		/// <summary>
		/// Equality uses the key, the instance number, and whether SourceInfo is null on both
		/// sides. Nothing inside SourceInfo is compared.
		/// </summary>
		public static bool operator ==(SourceInitObject initObject1, SourceInitObject initObject2)
		{
			if ((initObject1.SourceKey == initObject2.SourceKey && initObject1.InstanceNumber == initObject2.InstanceNumber) && ((initObject1.SourceInfo != null && initObject2.SourceInfo != null) || (initObject1.SourceInfo == null && initObject2.SourceInfo == null)))
			{
				return true;
			}

			return false;
		}

		public static bool operator !=(SourceInitObject initObject1, SourceInitObject initObject2)
		{
			return !(initObject1 == initObject2);
		}

		#endregion Public Constructors

		#region Public Vars

		public SourceDeviceUserDefaults UserDefaults;

		#endregion Public Vars

		#region Public Methods

		public override int GetHashCode()
		{
			// SourceKey must not be null, or the hash throws. The hash is built from the same
			// fields as ==.
			return this.SourceKey.GetHashCode() ^ this.InstanceNumber.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != typeof(SourceInitObject))
			{
				return false;
			}

			return this == (SourceInitObject)obj;
		}

		/// <summary>
		/// Ordering is by key, then by instance number. A difference in key always decides first.
		/// </summary>
		public int CompareTo(SourceInitObject obj)
		{
			int value = String.Compare(this.SourceKey, obj.SourceKey);

			if (value != 0)
			{
				return value;
			}

			return this.InstanceNumber - obj.InstanceNumber;
		}

		#endregion Public Methods
	}
}
