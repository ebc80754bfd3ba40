using System.Xml.Serialization;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// Meters maintain their own copy of a MeterInitObject. This object
	/// is the serializable version
	/// </summary>
	public class XML_MeterInit
	{
		[XmlAttribute]
		public int MeterTypeID;
		[XmlAttribute]
		public string MeterSerial;
		[XmlElement]
		public MeterDeviceInfo MeterDeviceInfo;

		/// <summary>
		/// XmlSerializer needs a parameterless constructor.
		/// </summary>
		public XML_MeterInit() { }

		public XML_MeterInit(MeterInitObject meterInit)
		{
			MeterTypeID = meterInit.MeterTypeID;
			MeterSerial = meterInit.MeterSerial;
			MeterDeviceInfo = meterInit.MeterDeviceInfo;
		}

		/// <summary>
		/// Profile is not serialized, so a rebuilt MeterInitObject always has a null Profile.
		/// </summary>
		public MeterInitObject GetMeterInitObj()
		{
			return new CalIO.MeterInitObject(MeterTypeID, MeterSerial, MeterDeviceInfo);
		}

	}
}
