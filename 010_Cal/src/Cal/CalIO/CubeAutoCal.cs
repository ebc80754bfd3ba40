/*
 * Runs an automatic 3D LUT calibration as a display command by passing each measurement cycle to
 * one child command at a time: the native gamut check, then white setup, then the ramps command,
 * then saturation sweeps. The framework calls GetCurrentIOCommand for the next write,
 * CurrentReadPositions for the points to measure and SetMeasuredState after reading. The first IO
 * command resets or confirms the 3D LUT before any child is consulted. The status text joins the
 * child's message with a point count and a time estimate drawn from the calibration log.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Cal.CalIO
{
	public abstract class CubeAutoCal : DisplayCommand
	{
		protected readonly CubeDataSet CubeData;
		private IOptions OptionInfo;
		private CubeLUT_Control CubeControls;
		private DeltaEFormulas DeltaE_Formula;
		private double CubeDE_Threshold;
		private double GsDE_Threshold;
		private bool AdjustWhiteLuminance;

		protected ICubeChildCommand CurrentCommand;
		Cube_NativeGamutCheck readGamutCommand;
		Cube_WhiteSetup setupWhiteCommand;
		Cube_WRGBCMY_Ramps_Cal rampsCommand;
		Cube_SaturationSweeps sweepCommand;

		protected abstract IDisplayIOCommand GetActualIO_Command();

		protected bool AllComplete { get; private set; }
		protected CalDisplay Display { get; private set; }

		List<IDisplayLevelCommand> CalibrateCommands = new List<IDisplayLevelCommand>();
		Queue<IDisplayLevelCommand> CommandOrder = new Queue<IDisplayLevelCommand>();
		/// <summary>
		/// Maps each packed read position seen so far to its encoded RGB index;
		/// CurrentReadPositions fills it.
		/// </summary>
		Dictionary<int, ulong> CompletedAndCurrentLevel = new Dictionary<int, ulong>();
		private CubeCalibrationParameters CalibrationParameters;

		/// <summary>
		/// Number of measurements already in the cube data at start; maxTotalPoints is the cap the
		/// progress text counts toward.
		/// </summary>
		readonly int initialPoints;
		readonly int maxTotalPoints;

		private bool WrittenFinalLUT;

		Stopwatch AutoCalTimer = new Stopwatch();

		public CubeAutoCal(CubeCalibrationParameters parameters)
		{
			// Makes the first GetCurrentIOCommand check or reset the 3D LUT; until it runs, the
			// other overrides skip the child command.
			needsReset = true;
			AutoCalTimer.Start();

			this.CalibrationParameters = parameters;
			CubeData = CalibrationParameters.CubeData;
			Display = CalibrationParameters.Display;
			CubeControls = CalibrationParameters.CubeControls;
			OptionInfo = CalibrationParameters.OptionInfo;
			DeltaE_Formula = CalibrationParameters.DeltaE_Formula;
			CubeDE_Threshold = CalibrationParameters.CubeDE_Threshold;
			GsDE_Threshold = CalibrationParameters.GsDE_Threshold;
			AdjustWhiteLuminance = CalibrationParameters.AdjustWhiteLuminance;

			initialPoints = CalibrationParameters.CubeData.Measurements.Count;
			if (parameters.DLC_MaxPoints == int.MaxValue)
			{
				// With no point limit, the cap is every luminance level cubed, e.g. 5 active
				// luminance bits give 125 points.
				maxTotalPoints = (int)Math.Pow(CalibrationParameters.CubeData.LuminanceRamps.CountActiveBits(), 3);
			}
			else
			{
				maxTotalPoints = initialPoints + parameters.DLC_MaxPoints;
			}

			CalibrationParameters.HardwareResponse.Display.AutoCalPoints.InitPoints(
				CalibrationParameters.CubeData.ChromaRamps.GetActiveBitIndexesAsShorts(),
				CalibrationParameters.CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts(),
				CalibrationParameters.OptionInfo.IsVideoLevels);

			// Only the gamut check is built here, because the other children need its measured
			// native gamut and are built in SwitchCommand.
			readGamutCommand = new Cube_NativeGamutCheck(
				CalibrationParameters.CubeData,
				CalibrationParameters.IncludeProfielData,
				CalibrationParameters.OptionInfo,
				Log);

			ReadsWhite = true;
			ReadsBlack = false;
			CurrentCommand = readGamutCommand;
			Display.IsVideo = CalibrationParameters.OptionInfo.IsVideoLevels;
			Display.Cube_LUT.SetAllInterpolated();
		}

		private bool isFirst = true;
		/// <summary>
		/// Advances the fixed order gamut check, white setup, ramps, sweeps; after the sweeps
		/// finish it marks everything complete and logs the run time.
		/// </summary>
		private void SwitchCommand()
		{
			if (CurrentCommand == readGamutCommand)
			{
				var nativeGamut = readGamutCommand.NativeGamut;
				setupWhiteCommand = new Cube_WhiteSetup(
					CalibrationParameters,
					nativeGamut,
					Log);

				rampsCommand = new Cube_WRGBCMY_Ramps_Cal(
					Display,
					CubeData.LuminanceRamps,
					CubeData,
					OptionInfo,
					CubeControls,
					nativeGamut,
					CubeDE_Threshold,
					DeltaE_Formula,
					GsDE_Threshold,
					Log);

				sweepCommand = new Cube_SaturationSweeps(
					CalibrationParameters,
					nativeGamut,
					Log);

				CurrentCommand = setupWhiteCommand;
				AppLogger.LogMessage(LoggingCategory.Info, "Cube AutoCal starting white calibration");
			}
			else if(CurrentCommand == setupWhiteCommand)
			{
				CurrentCommand = rampsCommand;
				AppLogger.LogMessage(LoggingCategory.Info, "Cube AutoCal switching to ramps calibration");
			}
			else if(CurrentCommand == rampsCommand)
			{
				CurrentCommand = sweepCommand;
				AppLogger.LogMessage(LoggingCategory.Info, "Cube AutoCal switching to saturation calibration");
			}
			else
			{
				AllComplete = true;
				AutoCalTimer.Stop();
				AppLogger.LogMessage(LoggingCategory.Info, "Cube AutoCal complete!!");
				AppLogger.LogMessage(LoggingCategory.Info, "Cube AutoCal ran " + AutoCalTimer.ElapsedMilliseconds.ToString() + "ms");
			}
		}

		public override string StatusMessage 
		{
			get
			{
				return CurrentCommand.StatusMessage + "\n" + CalculateProgressAndETA();
			}
			protected set { base.StatusMessage = value; }
		}

		bool needsReset;

		internal override bool IsInitialized
		{
			get
			{
				// A pending reset or a child switching points counts as initialized, so the
				// child's own check is skipped in those states.
				if(needsReset || CurrentCommand.SwitchingPoints)
					return true;

				return CurrentCommand.IsInitialized;
			}
		}

		public override DisplayCommandTypes DisplayCommandType { get { return DisplayCommandTypes.FullCubeCal; } }

		internal override RunType RunType => RunType.Cube;

		public override void SetMeasuredState(CalDisplay display)
		{
			if (needsReset)
				return;

			// On the first measurement, read positions are taken before and after the child
			// handles it. If they differ and the LUT is not at default, the 3D LUT is cleared
			// inside the IO start and end calls.
			int[] current = null;
			if (isFirst)
				current = CurrentReadPositions();

			CurrentCommand.SetMeasuredState(display);

			if (isFirst)
			{
				int[] other = CurrentReadPositions();

				if (!Utility.ArraysEqual(current, other) && Display.Is3DLutDefault() == false)
				{
					Display.OnDisplayIOStarting();
					IOManager.Instance.OnBlockingIO_StatusChanged(Localizer.LOC("CLEARING_3D_LUT"), false);
					Display.Reset_3D_Lut(true);
					Display.OnDisplayIOEnding();
				}

				isFirst = false;
			}

			if (CurrentCommand.Completed)
				SwitchCommand();
		}

		internal override IDisplayIOCommand GetCurrentIOCommand()
		{
			if (needsReset)
			{
				// An already default LUT with a unity spline needs no reset, so a no-op is sent
				// instead.
				if (Display.Is3DLutDefault() && Display.Pattern3DLUT.SplineToAccess.InUnity)
				{
					needsReset = false;
					return new NoOperationCommand();
				}
				else
				{
					needsReset = false;
					return new Reset_3D_LUT();
				}
			}

			// Copies AllComplete at the moment the last IO command is requested, so Completed
			// turns true only once the final LUT command has been handed out.
			WrittenFinalLUT = AllComplete;
			return GetActualIO_Command();
		}

		internal override int[] CurrentReadPositions()
		{
			int[] ret;
			if (needsReset)
				ret = new int[0];
			else
			{
				ret = CurrentCommand.CurrentReadPositions();

				foreach (var pack in ret)
				{
					// Duplicate positions are added only once.
					if (false == CompletedAndCurrentLevel.Keys.Contains(pack))
					{
						CubeCollection.Unpack32Bit(pack, out ushort L, out ushort C, out ushort T);
						CompletedAndCurrentLevel.Add(pack, Colorspace.EncodeRGB_Index(L, C, T));
					}

				}
			}
			return ret;
		}

		public override bool Completed { get { return WrittenFinalLUT ? true : WrittenFinalLUT; } }
		public override bool CompletedSuccessfully
		{
			get
			{
				return setupWhiteCommand.CompletedSuccessfully
					&& rampsCommand.CompletedSuccessfully
					&& sweepCommand.CompletedSuccessfully;
			}
		}

		private string CalculateProgressAndETA()
		{
			string replacement;
			int final;
			int minutes = CalculateMinutesRemaining(out final);

			// For the first two minutes the estimate is replaced by a "calculating" text, since
			// the read rate is not yet meaningful.
			if (AutoCalTimer.ElapsedMilliseconds / 60000 < 2)
			{
				replacement = Localizer.LOC("CALC_REMAINING_TIME");
			}
			else
			{
				replacement = minutes.ToString() + " " + Localizer.LOC("AUTOCUBE_REMAINING_TIME");
			}

			// "Up to" is shown only when points can be added beyond the initial set.
			string upTo = (initialPoints == maxTotalPoints) ? "" : Localizer.LOC("UP_TO") + " ";

			return string.Format(Localizer.LOC("AUTOCUBE_REMAINING_MESSAGE"), final, upTo, maxTotalPoints, replacement);
		}

		private int CalculateMinutesRemaining(out int finishedPoints)
		{
			var secondsPerRead = AutoCalTimer.ElapsedMilliseconds / 1000.0 / Meter_IO_Agent.ReadsInfo.ReadCount;

			int activePoint;
			int activeReads;

			var readsPerPoint = CalculateReadsPerPoint(out finishedPoints, out activePoint, out activeReads);
			// Initial points not yet finished or active; after that, only added points remain.
			int totalPointsRemaining = initialPoints - (finishedPoints + activePoint);

			int remainingInterps;
			if (totalPointsRemaining > 0)
			{
				// Assumes three quarters of the allowed extra points will be used, e.g. initial
				// 100, max 200, 40 finished, 1 active gives 59 + 75 = 134.
				remainingInterps = totalPointsRemaining + (int)(0.75 * (maxTotalPoints - initialPoints));
			}
			else
			{
				remainingInterps = (int)(0.75 * (maxTotalPoints - (finishedPoints + activePoint)));
			}
			// Adds the reads the active points still need, e.g. 134 points at 3 reads per point,
			// with one active point that has made 2 reads, gives 402 + 1 = 403.
			int readsRemaining = (int)(remainingInterps * readsPerPoint + (activePoint * readsPerPoint - activeReads));

			// The added minute makes any remainder under 60 seconds show as 1.
			return (int)(secondsPerRead * readsRemaining) / 60 + 1;
		}

		double CalculateReadsPerPoint(out int completedPoints, out int activePoint, out int activePointReads)
		{
			int totalReads = 0;
			completedPoints = 0;
			activePoint = 0;
			activePointReads = 0;
			foreach (var point in Log.CalibrationPoints)
			{
				// Finished points feed the average, while still-active points count only after
				// more than one loop.
				if (point.CompletionType != AutoCalPoint_Completion_Reasons.StillActive)
				{
					completedPoints++;
					totalReads += point.Loops.Count;
				}
				else if (point.Loops.Count > 1)
				{
					activePoint++;
					activePointReads += point.Loops.Count;
				}
			}
			// Average loops per finished point.
			return totalReads / (double)completedPoints;
		}
	}
}
