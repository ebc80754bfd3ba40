/*
 * Read settings pairing a ReadTypes value with a UsesSoftSPD flag, both fixed at construction,
 * plus a subclass adding a Y trigger value that can be changed later.
 */
namespace Cal.CalIO
{
	public class ReadTypeInfo
	{
		public ReadTypeInfo(ReadTypes newReadType, bool useSoftSPD)
		{
			ReadType = newReadType;
			UsesSoftSPD = useSoftSPD;
		}

		#region Properties
		public ReadTypes ReadType { get; private set; }
		public bool UsesSoftSPD { get; private set; }
		#endregion
	}

	internal class TriggerReading : ReadTypeInfo
	{
		double _YTrigger;
		/// <summary>
		/// Without an explicit read type, a trigger reading uses AutoSense.
		/// </summary>
		public TriggerReading(double yTrigger, bool useSoftSPD) : base(ReadTypes.AutoSense, useSoftSPD)
		{
			_YTrigger = yTrigger;
		}
		public TriggerReading(double yTrigger, ReadTypes actualReadType, bool useSoftSPD) : base(actualReadType, useSoftSPD)
		{
			_YTrigger = yTrigger;
		}

		#region Properties
		public double YTrigger
		{
			get { return _YTrigger; }
			set { _YTrigger = value; }
		}
		#endregion
	}
}
