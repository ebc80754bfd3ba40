using System;
using System.Linq;
using System.Threading;

namespace Cal.CalIO
{
	/// <summary>
	/// The measurement data of one context: one data set per run type, all on the context's
	/// options.
	/// </summary>
	public class CalData : IOptionsProvider
	{
		private IOptions options;
		private object dataLock = new object();

		public event EventHandler OptionsChanging;
		public event EventHandler OptionsChanged;

		internal CalData(IOptions options)
		{
			this.options = options;
			GrayScaleData = new GrayScaleDataSet(new Colorspace(this, true, false), this);
			GamutData = new GamutDataSet(new Colorspace(this, false, false), this);
			SpectrumData = new GamutDataSet(new Colorspace(this, false, false), this);
			GamutLuminanceData = new GamutLuminanceRampsDataSet(new Colorspace(this, false, false), this);
			GamutSaturationData = new GamutSaturationRampsDataSet(new Colorspace(this, false, false), this);
			ColorCheckerData = new ColorCheckerDataSet(new Colorspace(this, false, false), this);
			CubeData = new CubeDataSet(new Colorspace(this, false, false), this);
			CGTData = new CGTDataSet(new Colorspace(this, false, false), this);
			UniformityData = new UniformityDataSet(this);
			HistoryData = new HistoryDataSet(this);
		}

		public IOptions Options
		{
			get { return options; }
			internal set
			{
				OptionsChanging?.Invoke(this, EventArgs.Empty);
				options = value;
				OptionsChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public GrayScaleDataSet GrayScaleData { get; private set; }
		public GamutDataSet GamutData { get; private set; }
		public GamutDataSet SpectrumData { get; private set; }
		public GamutLuminanceRampsDataSet GamutLuminanceData { get; private set; }
		public GamutSaturationRampsDataSet GamutSaturationData { get; private set; }
		public ColorCheckerDataSet ColorCheckerData { get; private set; }
		public CubeDataSet CubeData { get; private set; }
		public CGTDataSet CGTData { get; private set; }
		public UniformityDataSet UniformityData { get; private set; }
		public HistoryDataSet HistoryData { get; private set; }

		/// <summary>
		/// Held by display IO for the whole of a command; Lock and UnLock pair up on one thread.
		/// </summary>
		public void Lock()
		{
			Monitor.Enter(dataLock);
		}

		public void UnLock()
		{
			Monitor.Exit(dataLock);
		}

		internal CalDataSet[] AllDataSets
		{
			get { return new CalDataSet[] { GrayScaleData, GamutData, SpectrumData, GamutLuminanceData, GamutSaturationData, ColorCheckerData, CubeData, CGTData, UniformityData, HistoryData }; }
		}

		public void ClearData()
		{
			foreach (CalDataSet set in AllDataSets)
			{
				set.ClearData();
			}
		}

		/// <summary>
		/// The saved form of every data set, in AllDataSets' order.
		/// </summary>
		internal XML_CalDataSet[] GetSerializedData()
		{
			return AllDataSets.Select(set => set.GetSerializedData()).ToArray();
		}

		/// <summary>
		/// Puts saved data sets back by position; false when one of them does not restore.
		/// </summary>
		internal bool RestoreSerializedData(XML_CalDataSet[] persistedData)
		{
			bool restored = true;
			CalDataSet[] sets = AllDataSets;
			for (int i = 0; i < sets.Length && i < persistedData.Length; i++)
			{
				if (persistedData[i] != null)
					restored &= sets[i].RestoreSerializedData(persistedData[i]);
			}
			return restored;
		}

		/// <summary>
		/// The data set of a run type, or null for run types without one (Specialty, None).
		/// </summary>
		public static CalDataSet GetDataSets(CalData data, RunType runType)
		{
			if (data == null)
				return null;
			switch (runType)
			{
				case RunType.GrayScale: return data.GrayScaleData;
				case RunType.Gamut: return data.GamutData;
				case RunType.GamutLuminanceRamps: return data.GamutLuminanceData;
				case RunType.GamutSaturationRamps: return data.GamutSaturationData;
				case RunType.Cube: return data.CubeData;
				case RunType.ColorChecker: return data.ColorCheckerData;
				case RunType.Uniformity: return data.UniformityData;
				case RunType.History: return data.HistoryData;
				case RunType.Spectrum: return data.SpectrumData;
				case RunType.CGT: return data.CGTData;
				default: return null;
			}
		}

		/// <summary>
		/// The data sets of a run type, one for each CalData; null when there are none.
		/// </summary>
		public static CalDataSet[] GetDataSets(CalData[] data, RunType runType)
		{
			if (data == null || data.Length == 0)
				return null;
			CalDataSet[] sets = data.Select(item => GetDataSets(item, runType)).ToArray();
			return sets.Any(set => set == null) ? null : sets;
		}
	}
}
