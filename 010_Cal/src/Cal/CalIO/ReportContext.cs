using CalWinCOM;

namespace Cal.CalIO
{
	/// <summary>
	/// A context that holds data for reports (options and data sets) without hardware.
	/// </summary>
	public class ReportContext
	{
		internal ReportContext(IOptions options)
		{
			Options = options;
			Data = new CalData(options);
		}

		public IOptions Options { get; private set; }
		public CalData Data { get; private set; }

		public CalColorLibCOM GetColorLibCOM()
		{
			return new CalColorLibCOM();
		}
	}
}
