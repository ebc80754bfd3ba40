using System;

namespace Cal.CalIO
{
	/// <summary>
	/// Result of one meter read. ValidRead is false until the meter has filled it.
	/// </summary>
	public abstract class ReadResult
	{
		protected ReadResult() : this(ReadTypes.Spectrum, DateTime.Now)
		{
		}

		protected ReadResult(ReadTypes readType, DateTime readTime)
		{
			ReadType = readType;
			ReadTime = readTime;
		}

		public ReadTypes ReadType { get; protected set; }
		public DateTime ReadTime { get; protected set; }
		public bool ValidRead { get; set; }
	}

	/// <summary>
	/// Result of an XYZ read. IR1 and IR2 stay NaN for meters that report no infrared values.
	/// </summary>
	public class XYZReadResult : ReadResult
	{
		public XYZReadResult(DateTime readTime) : base(ReadTypes.XYZ, readTime)
		{
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
		public double IR1 { get; set; } = double.NaN;
		public double IR2 { get; set; } = double.NaN;
	}
}
