/*
 * Serializable mirror of DisplayInitObject: one constructor copies its fields in, and
 * GetDisplayInitObject builds a new object from them. XmlSerializer writes DisplayInfo as an
 * element and the other fields as attributes.
 */
using System.Xml.Serialization;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// Displays maintain their own copy of a DisplayInitObject. This object
	/// is the serializable version.
	/// </summary>
	public class XML_DisplayInit
	{
		[XmlElement]
		public DisplayDeviceInfo DisplayInfo;
		[XmlAttribute]
		public string DisplayKey;
		[XmlAttribute]
		public int SocketPort;
		[XmlAttribute]
		public int CommPort;
		[XmlAttribute]
		public string IP;
		[XmlAttribute]
		public double Delay;
		[XmlAttribute]
		public int InstanceNumber;

		/// <summary>
		/// Parameterless constructor that XmlSerializer needs to create instances when
		/// deserializing.
		/// </summary>
		public XML_DisplayInit() { }

		public XML_DisplayInit(DisplayInitObject myInit)
		{
			DisplayInfo = myInit.DisplayInfo;
			DisplayKey = myInit.DisplayKey;
			InstanceNumber = myInit.InstanceNumber;
			CommPort = myInit.CommPort;
			SocketPort = myInit.SocketPort;
			IP = myInit.IP;
			Delay = myInit.Delay;
		}

		public DisplayInitObject GetDisplayInitObject()
		{
			return new DisplayInitObject(DisplayKey, InstanceNumber, DisplayInfo)
			{
				InstanceNumber = InstanceNumber,
				CommPort = CommPort,
				SocketPort = SocketPort,
				IP = IP,
				Delay = Delay
			};
		}
	}
}
