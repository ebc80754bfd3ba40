using System;
using System.Linq;
using System.Collections.Generic;
using CalAppPlatform;


using MathNet.Numerics.LinearAlgebra;

namespace Cal.CalIO
{
	/// <summary>
	/// Calibration command that measures the white, red, green, blue and black patches, builds a
	/// gamut from those readings, and rewrites the 3D LUT so that target-gamut colours are
	/// reproduced on the measured panel.
	/// </summary>
	public class MatrixBasedLUT : DisplayCommand, IHardwareCubeCalibrateCommand, IFixedReadCommand
	{
		protected CalDisplay display;
		/// <summary>
		/// Holds the measurements that GetMeasuredGamut looks up by encoded colour index.
		/// </summary>
		protected readonly CubeDataSet CubeData;

		private CubeCalibrationParameters CalibrationParameters;

		private IOptions OptionInfo;

		/// <summary>
		/// LUT indexes between lutBlack and lutWhite inclusive, in ascending order; these are the
		/// points written by the final hardware command.
		/// </summary>
		private ushort[] inRangePoints;

		/// <summary>
		/// LUT codes for 0% and 100%, which depend on the LUT bit depth and on video versus full
		/// levels.
		/// </summary>
		private readonly ushort lutBlack;
		private readonly ushort lutWhite;

		private ushort[] originalChromaRamp;



		private bool _IsInitialized = false;
		protected bool AllComplete { get; private set; }


		private bool WrittenFinalLUT = false;


		public int ReadsRemaing { get; set; }
		/// <summary>
		/// Starts empty and is filled by UpdateReadSteps the first time IsInitialized is read.
		/// SetMeasuredState empties it again.
		/// </summary>
		private int[] _CurrentReadPositions = new int[0];

		public MatrixBasedLUT(CubeCalibrationParameters legacyInfo)
		{
			CalibrationParameters = legacyInfo;
			CubeData = CalibrationParameters.CubeData;
			OptionInfo = CalibrationParameters.OptionInfo;

			display = legacyInfo.Display;

			ReadsBlack = true;
			ReadsWhite = true;

			// Runs before the level bounds and inRangePoints are derived from the same Cube_LUT.
			legacyInfo.Display.Cube_LUT.SetAllInterpolated();
			
			lutBlack = (ushort)Utility.GetBitFromPercent(0.0, display.Cube_LUT.Is8Bit, OptionInfo.IsVideoLevels);
			lutWhite = (ushort)Utility.GetBitFromPercent(100.0, display.Cube_LUT.Is8Bit, OptionInfo.IsVideoLevels);

			inRangePoints = display.Cube_LUT.AvailableIndexes.Where((ushort point) =>
			{
				return point >= lutBlack && point <= lutWhite;
			}).OrderBy((ushort point) =>
			{
				return point;
			}).ToArray();
		}

		/// <summary>
		/// Queues five patches: white, red, green, blue and black, each built from the white and
		/// black read levels. They are encoded two ways. The EncodeRGB_Index form goes to the cube
		/// controller as dynamic points and matches the keys that GetMeasuredGamut reads back. The
		/// packed form becomes the read positions. Distinct removes repeats, so if WhiteLevel
		/// equals BlackLevel all five collapse to one position and ReadsRemaing is 1.
		/// </summary>
		private void UpdateReadSteps()
		{
			ushort whiteRead = (ushort)OptionInfo.WhiteLevel; ;
			ushort blackRead = (ushort)OptionInfo.BlackLevel;

			List<int> toAdd = new List<int>();
			toAdd.Add(CubeCollection.PackTo32Bit(whiteRead, whiteRead, whiteRead));
			toAdd.Add(CubeCollection.PackTo32Bit(whiteRead, blackRead, blackRead));
			toAdd.Add(CubeCollection.PackTo32Bit(blackRead, whiteRead, blackRead));
			toAdd.Add(CubeCollection.PackTo32Bit(blackRead, blackRead, whiteRead));
			toAdd.Add(CubeCollection.PackTo32Bit(blackRead, blackRead, blackRead));

			List<ulong> intAdd = new List<ulong>();
			intAdd.Add(Colorspace.EncodeRGB_Index(whiteRead, whiteRead, whiteRead));
			intAdd.Add(Colorspace.EncodeRGB_Index(whiteRead, blackRead, blackRead));
			intAdd.Add(Colorspace.EncodeRGB_Index(blackRead, whiteRead, blackRead));
			intAdd.Add(Colorspace.EncodeRGB_Index(blackRead, blackRead, whiteRead));
			intAdd.Add(Colorspace.EncodeRGB_Index(blackRead, blackRead, blackRead));

			var genericDesc = OptionInfo.SelectedCubeController as LuminanceRampCubeDescription;
			genericDesc.AddDynamicPoints(intAdd);

			_CurrentReadPositions = toAdd.Distinct().ToArray();
			BlockingType = BlockingStatusTypes.ReadBasedMessage;
			ReadsRemaing = _CurrentReadPositions.Length;
			StatusMessage = Localizer.LOC("READING_MATRIX_LUT");
		}

		private bool needsReset = true;

		/// <summary>
		/// Marks the run complete only after the reset has been issued and the read steps exist,
		/// and clears the read positions so no more patches are requested.
		/// </summary>
		public override void SetMeasuredState(CalDisplay display)
		{
			if (!needsReset && _IsInitialized)
			{
				AllComplete = true;
				_CurrentReadPositions = new int[0];
			}
		}

		public override DisplayCommandTypes DisplayCommandType
		{
			get { return DisplayCommandTypes.FullCubeCal; }
		}

		internal override RunType RunType
		{
			get { return RunType.Cube; }
		}


		internal override int[] CurrentReadPositions()
		{
			return _CurrentReadPositions;
		}

		/// <summary>
		/// Reading this property has a side effect: the first read builds the read steps.
		/// </summary>
		internal override bool IsInitialized
		{
			get
			{
				if (!_IsInitialized)
				{
					UpdateReadSteps();
					_IsInitialized = true;
				}
				return _IsInitialized;
			}
		}

		public override bool Completed
		{
			get
			{
				if (WrittenFinalLUT)
				{
					return true;
				}

				return WrittenFinalLUT;
			}
		}

		public override bool CompletedSuccessfully
		{
			get
			{
				return Completed;
			}
		}

		/// <summary>
		/// Returns one command per call. While needsReset is set, the result is a single
		/// Reset_3D_LUT. After that it is a no-op until SetMeasuredState sets AllComplete. Then the
		/// in-range LUT is written and WrittenFinalLUT is set, which makes Completed true.
		/// </summary>
		internal override IDisplayIOCommand GetCurrentIOCommand()
		{
			if (AllComplete)
			{
				WrittenFinalLUT = true;
				return new HardwareSetCubeIOCommand(this, true, inRangePoints, inRangePoints);
			}
			else if (needsReset)
			{
				needsReset = false;
				return new Reset_3D_LUT();
			}

			return new NoOperationCommand();
		}

		/// <summary>
		/// Primary luminances are divided by white luminance. For example, red Y 50 with white Y
		/// 250 gives a relative Y of 0.2. White keeps only its chromaticity.
		/// </summary>
		private CalGamut GetMeasuredGamut()
		{
			ushort whiteRead = (ushort)OptionInfo.WhiteLevel; ;
			ushort blackRead = (ushort)OptionInfo.BlackLevel;

			ulong white = Colorspace.EncodeRGB_Index(whiteRead, whiteRead,whiteRead);
			ulong red = Colorspace.EncodeRGB_Index(whiteRead, blackRead, blackRead);
			ulong green = Colorspace.EncodeRGB_Index(blackRead, whiteRead, blackRead);
			ulong blue = Colorspace.EncodeRGB_Index(blackRead, blackRead, whiteRead);



			MeasureDataPoint w = CubeData.GetSingleMeasureByColorspace(white);
			MeasureDataPoint r = CubeData.GetSingleMeasureByColorspace(red);
			MeasureDataPoint g = CubeData.GetSingleMeasureByColorspace(green);
			MeasureDataPoint b = CubeData.GetSingleMeasureByColorspace(blue);

			CalGamut g1 = new CalGamut("tempGamut");

			g1.Red.SetAll(r.x, r.y, r.Y / w.Y);
			g1.Green.SetAll(g.x, g.y, g.Y / w.Y);
			g1.Blue.SetAll(b.x, b.y, b.Y / w.Y);
			g1.White.SetAll(w.x, w.y);

			g1.ProcessGamutUpdate();

			return g1;
		}

		/// <summary>
		/// Remaps each LUT entry whose channels are all at or above black. The entry's percentage
		/// RGB is converted to XYZ using the target gamut, then back to RGB using the measured
		/// gamut. All results are then rescaled together so the largest channel lands at 100%.
		/// </summary>
		public void SetInterpolatedData(CubeLUT_Control_DDC controlsToSet)
		{
			CalGamut c = GetMeasuredGamut();

			// The black and white percentages here always use full levels (false), whereas the
			// per-entry conversions below use OptionInfo.IsVideoLevels.
			double black_point = Utility.GetPercentActualFromBit(lutBlack,
				controlsToSet.Is8Bit, false);

			double totalYRange = Utility.GetPercentActualFromBit(lutWhite, controlsToSet.Is8Bit, false) - black_point;
			// The ratio of the span above black to the span between the black and white codes.
			double yrangemult = (100.0 - black_point) / totalYRange;

			double yTarget = 0.0;
			Dictionary<ulong, Tuple<double, double, double>> readingSet = new Dictionary<ulong, Tuple<double, double, double>>();

			foreach (var v in controlsToSet.LUT.Values)
			{
				if (v.RedIndex >= lutBlack && v.GreenIndex >= lutBlack && v.BlueIndex >= lutBlack)
				{
					double red = Utility.GetPercentActualFromBit(v.RedIndex, controlsToSet.Is8Bit, OptionInfo.IsVideoLevels);
					double green = Utility.GetPercentActualFromBit(v.GreenIndex, controlsToSet.Is8Bit, OptionInfo.IsVideoLevels);
					double blue = Utility.GetPercentActualFromBit(v.BlueIndex, controlsToSet.Is8Bit, OptionInfo.IsVideoLevels);


					StimulusRGB inGamut = new StimulusRGB(red, green, blue);


					StimulusRGB mappedVal = Formulas.XYZtoRGB_(Formulas.RGBtoXYZ_(inGamut, OptionInfo.GamutCoordinates, OptionInfo.GammaController, CubeData.Y_Min, CubeData.Y_Max), c, OptionInfo.GammaController, CubeData.Y_Min, CubeData.Y_Max);

					// Tracks the largest mapped channel over all accepted entries. The final scale
					// is based on it, so every output stays at or below 100%.
					yTarget = Math.Max(yTarget, Math.Max(mappedVal.StimulusRed, Math.Max(mappedVal.StimulusGreen, mappedVal.StimulusBlue)));

					readingSet.Add(v.LutspaceIndex, new Tuple<double, double, double>(mappedVal.StimulusRed, mappedVal.StimulusGreen, mappedVal.StimulusBlue));
				}
			}

			// yTarget holds the largest channel over all entries added to readingSet. If no point
			// passes the black test, yTarget stays 0 and the division gives infinity or NaN.
			totalYRange *= yrangemult / yTarget;
					

			bool AdjustBlackToTarget = this.OptionInfo.AdjustBlackToTarget;
			// After the rescale, totalYRange equals (100 - black_point) / yTarget. For example,
			// with black_point 5 and yTarget 1.2 the scale is about 79.17, so a channel of 1.2
			// becomes 100 and a channel of 0 becomes 5.
			foreach (var v in readingSet)
			{
				var y = v.Value;
				CubeLUT_Point pointToSetValue = controlsToSet.LUT[v.Key];

				// An entry counts as black only when all three channel indexes equal lutBlack
				// exactly.
				bool wasBlack = (pointToSetValue.RedIndex == lutBlack &&
								pointToSetValue.GreenIndex == lutBlack &&
								 pointToSetValue.BlueIndex == lutBlack);


				if (AdjustBlackToTarget || !wasBlack)
				{
					//Scale Percent to blackPoint
					double redval = Math.Max(y.Item1 * totalYRange + black_point, black_point);
					// Out-of-gamut mappings can produce negative channels; Math.Max lifts them to
					// black_point.
					double greenval = Math.Max(y.Item2 * totalYRange + black_point, black_point);
					double blueval = Math.Max(y.Item3 * totalYRange + black_point, black_point);

					pointToSetValue.SetRGB_Triplet(redval, greenval, blueval);
				}

				// This is set on every remapped entry, including black entries whose values were
				// left unchanged.
				pointToSetValue.IsManualSet = true;
			}
		}

	}

	/// <summary>
	/// Holds named factory targets: primary chromaticities, an xy tolerance, maximum luminance and
	/// CR. All are read-only outside the constructor, except where ClearMaxYCheck resets MaxY.
	/// </summary>
	public class FactoryTargets
	{
		public string Name { get; private set; }

		public double Red_x { get; private set; }

		public double Red_y { get; private set; }

		public double Green_x { get; private set; }

		public double Green_y { get; private set; }

		public double Blue_x { get; private set; }

		public double Blue_y { get; private set; }

		public double xy_Tolerences { get; private set; }

		public double MaxY { get; private set; }

		public double CR { get; private set; }

		public FactoryTargets(double red_x, double red_y, double green_x, double green_y, double blue_x, double blue_y, double tolerence, double maxY, double cr, string name)
		{
			Name = name;
			Red_x = red_x;
			Red_y = red_y;
			Green_x = green_x;
			Green_y = green_y;
			Blue_x = blue_x;
			Blue_y = blue_y;
			xy_Tolerences = tolerence;
			MaxY = maxY;
			CR = cr;
		}

		/// <summary>
		/// Sets MaxY to zero; this is the only change possible after construction.
		/// </summary>
		public void ClearMaxYCheck()
		{
			MaxY = 0;
		}
	}
}
