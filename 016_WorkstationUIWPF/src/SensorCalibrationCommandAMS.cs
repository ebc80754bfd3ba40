/*
 * Runs a stepwise sensor calibration built on FactoryCalCommandHPDCA. After the base update, each
 * SetMeasuredState call handles the measurements of currentStep, asks for the next read and moves
 * currentStep forward. The sequence first derives white, red, green and blue cube indexes from the
 * active ramp levels. It then captures three WRGB sets while lumRange goes 0, 1/3, 2/3, 1, and
 * finally reads the luminance ramps into an ordered XYZ/IR/Rad array while checking monotonicity.
 * GetAMSMeasurementResult flattens hpdcaAmsReadings into five doubles per reading and fails the
 * result if ramps were non-monotonic or there was no data. Max-read, WRGB and data validation all
 * pass unconditionally here.
 */
namespace WorkstationUI_WPF
{
  #region usings

  using System;
  using System.Collections.Generic;
  using System.Linq;

  using CalAppPlatform;

  using Cal.CalIO;


  #endregion

  public class SensorCalibrationCommandAMS : FactoryCalCommandHPDCA
  {
    #region Constructors and Destructors

    public SensorCalibrationCommandAMS(CubeCalibrationParameters legacyInfo, string profilePath, FactoryTargets factoryTargets) :
      base(legacyInfo, profilePath, factoryTargets)
    {
      AMSMatrixVersion = 30;

      // Step 0 is handled by the first SetMeasuredState call after initialisation.
      this.currentStep = 0;

      this.UpdateAMSReadSteps();

      this.InitAMSLevels();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Write-only; forwards straight to the base AGAIN field.
    /// </summary>
    public byte Again
    {
      set { AGAIN = value; }
    }

    /// <summary>
    /// Write-only; forwards straight to the base ATIME field.
    /// </summary>
    public short Atime
    {
      set { ATIME = value; }
    }

    #endregion

    #region Public Methods and Operators

    public ICalibrationResult GetAMSMeasurementResult()
    {
      // Before completion the result is marked unavailable, with no message and no data.
      if (Completed)
      {
        var errormessage = string.Empty;
        object result = this.GetResultInternal();

        // When both checks fail, the messages combine into "Profile data does not appear to be
        // monotonic and substantial".
        if (!this.isMonotonicRamps)
        {
          errormessage = "Profile data does not appear to be monotonic";
        }

        if (result == null)
        {
          errormessage = string.IsNullOrEmpty(errormessage)
                           ? "Profile data does not appear to be substantial"
                           : errormessage + " and substantial";
        }

        // Completed is already true in this branch, so success means no error message was set.
        var isSuccess = string.IsNullOrEmpty(errormessage) ? Completed : false;

        // The first argument is true even on failure, marking that a finished result with its
        // message is available.
        return new CalibrationResult(true, isSuccess, errormessage, result);
      }

      return new CalibrationResult(false, false, string.Empty, null);
    }

    #endregion

    protected override void InitLevels()
    {
      // When needInitLevels is false, the four indexes keep whatever values they already had.
      if (this.needInitLevels)
      {
        this.originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();

        // Max and Min throw on an empty level list. If the active levels ran from 0 to 255, W
        // would pack (255,255,255), R (255,0,0), G (0,255,0) and B (0,0,255).
        var maxSteps = this.originalChromaRamp.Max();
        var minSteps = this.originalChromaRamp.Min();
        this.WIndex = CubeCollection.PackTo32Bit(maxSteps, maxSteps, maxSteps);
        this.RIndex = CubeCollection.PackTo32Bit(maxSteps, minSteps, minSteps);
        this.GIndex = CubeCollection.PackTo32Bit(minSteps, maxSteps, minSteps);
        this.BIndex = CubeCollection.PackTo32Bit(minSteps, minSteps, maxSteps);
      }
    }

    protected override void SetAMSSensorCalibrationRead()
    {
      // Read positions come from GetCalAMSPoints; the blocking type then marks this read for
      // validation and completion.
      _CurrentReadPositions = GetCalAMSPoints();


      this.BlockingType = BlockingStatusTypes.ValidateAndCompleteRead;

    }

    public override void SetMeasuredState(CalDisplay display)
    {
      // Base processing always runs first; step handling happens only once _IsInitialized is set.
      base.SetMeasuredState(display);

      if (this._IsInitialized)
      {
        switch (this.currentStep)
        {
          case (int)FactoryCalStepAMS2.Init_Max:

            this.InitLevels();
            this.SetMaxRead();
            break;

          case (int)FactoryCalStepAMS2.Max_Read:

            // The white reading is passed on, but VerifyMaxRead here only sets MinPeakMet.
            this.VerifyMaxRead(((CalDataSet)this.CubeData).GetSingleMeasure(this.WIndex).XYZ_xy);
            this.SetMatrixRead();
            lumRange = 0.0;

            break;

          case (int)FactoryCalStepAMS2.Matrix_Read:

            // Kept in W, R, G, B order, matching the four indexes built in InitLevels.
            this.minReadings = new[]
                             {
                               ((CalDataSet)this.CubeData).GetSingleMeasure(this.WIndex).XYZ_xy,
                               ((CalDataSet)this.CubeData).GetSingleMeasure(this.RIndex).XYZ_xy,
                               ((CalDataSet)this.CubeData).GetSingleMeasure(this.GIndex).XYZ_xy,
                               ((CalDataSet)this.CubeData).GetSingleMeasure(this.BIndex).XYZ_xy
                             };

            // ValidateWRGB always returns true here, so this stored value is always true.
            this.minGamut = this.ValidateWRGB(this.minReadings, this.BacklightLevels[0]);
            lumRange = 1.0 / 3.0;

            break;

          case (int)FactoryCalStepAMS2.One_Third_Lum_Read:

            this.oneThirdReadings = new[]
                                  {
                                    ((CalDataSet)this.CubeData).GetSingleMeasure(this.WIndex).XYZ_xy,
                                    ((CalDataSet)this.CubeData).GetSingleMeasure(this.RIndex).XYZ_xy,
                                    ((CalDataSet)this.CubeData).GetSingleMeasure(this.GIndex).XYZ_xy,
                                    ((CalDataSet)this.CubeData).GetSingleMeasure(this.BIndex).XYZ_xy
                                  };

            this.firstThridGamut = this.ValidateWRGB(this.oneThirdReadings, this.BacklightLevels[1]);
            lumRange = 2.0 / 3.0;

            break;

          case (int)FactoryCalStepAMS2.Two_Thirds_Lum_Read:

            this.twoThirdReadings = new[]
                                    {
                                      ((CalDataSet)this.CubeData).GetSingleMeasure(this.WIndex).XYZ_xy,
                                      ((CalDataSet)this.CubeData).GetSingleMeasure(this.RIndex).XYZ_xy,
                                      ((CalDataSet)this.CubeData).GetSingleMeasure(this.GIndex).XYZ_xy,
                                      ((CalDataSet)this.CubeData).GetSingleMeasure(this.BIndex).XYZ_xy
                                    };

            this.secondThirdGamut = this.ValidateWRGB(this.twoThirdReadings, this.BacklightLevels[2]);

            // Read steps are updated after the third WRGB set and before the ramps step.
            this.UpdateReadSteps();
            lumRange = 1.0;

            break;

          case (int)FactoryCalStepAMS2.Ramps_Read:

            // Sets isMonotonicRamps through the out argument; the method also assigns that field
            // itself.
            this.RampReadingsAMS = this.GetSortedCubeDataAMS2(this.CubeData, out this.isMonotonicRamps);
            this.AllReadingsAMS = new List<XYZ_IR_Rad>(this.RampReadingsAMS).ToArray();
            this.FillAMSArrayData2();
            // No positions are left to read after the ramps, and AllComplete marks the sequence
            // done.
            this._CurrentReadPositions = new int[] { };
            this.AllComplete = true;
            break;

          case (int)FactoryCalStepAMS2.Finish:

            this.AllComplete = true;
            break;
        }

        // Capped at the largest FactoryCalStepAMS2 value, so once there, later calls re-enter that
        // step's case instead of running past the enum.
        this.currentStep = Math.Min(this.currentStep + 1, (Enum.GetValues(typeof(FactoryCalStepAMS2)).Cast<int>().Max()));
      }
    }

    protected override bool ValidateData()
    {
      return true;
    }

    private object GetResultInternal()
    {
      // A null or empty reading list gives a null result, which GetAMSMeasurementResult reports as
      // not substantial.
      var readingsCount = (this.hpdcaAmsReadings == null) ? 0 : this.hpdcaAmsReadings.Count();

      if (readingsCount > 0)
      {
        // Five slots per reading (X, Y, Z, IR, Rad): 3 readings give 15 doubles, with reading 2 at
        // indexes 10 to 14.
        var ramp = new double[readingsCount * 5];

        for (var i = 0; i < readingsCount; i++)
        {
          var index = i * 5;

          // Every element must be an XYZ_xy, or the cast throws.
          ramp[index] = ((XYZ_xy)this.hpdcaAmsReadings[i]).X;
          ramp[index + 1] = ((XYZ_xy)this.hpdcaAmsReadings[i]).Y;
          ramp[index + 2] = ((XYZ_xy)this.hpdcaAmsReadings[i]).Z;
          ramp[index + 3] = this.hpdcaAmsReadings[i].IR;
          ramp[index + 4] = this.hpdcaAmsReadings[i].Rad;
        }
        return ramp;
      }
      return null;
    }

    private XYZ_IR_Rad[] GetSortedCubeDataAMS2(CubeDataSet mycubeData, out bool isMonotonic)
    {
      /// NOTE: This name 'isMonotonic' ^ and accumulation of truth & falth from monotonicity check is something lacks
      /// grasp of understanding, i.e. name 'isMonotonic' becomes false if any pair of levels of red, grn, blu ramp
      /// levels fail the whatever criterion of VerifyMonotonicPoints is. And & of booleans violates false-fast of
      /// && protocol even if && is among other complicatory boolean's not either assigned nor entirely evaluated
      /// to absorb side effects (e.g. assurance of NOT evaluating if a previous step has failed) at time of assign. 

      isMonotonic = true;

      // levels[0] is taken as the lowest level and the last as the highest. The output holds
      // black, then gray, red, green and blue for each later level: 5 levels give 1 + 4×4 = 17
      // entries.
      var list = new List<XYZ_IR_Rad>();

      var levels = mycubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();

      var lowestlevel = levels[0];
      var highestlevel = levels.Last();

      var blackReading = ((CalDataSet)mycubeData).GetSingleMeasure(CubeCollection.PackTo32Bit(lowestlevel, lowestlevel, lowestlevel)).XYZ_IR_Rad;

      // White and the three full-level primaries are fetched once and used as fixed references in
      // the checks below.
      var whiteReading = ((CalDataSet)mycubeData).GetSingleMeasure(CubeCollection.PackTo32Bit(highestlevel, highestlevel, highestlevel)).XYZ_IR_Rad;
      var lastReadingRed = ((CalDataSet)mycubeData).GetSingleMeasure(CubeCollection.PackTo32Bit(highestlevel, lowestlevel, lowestlevel)).XYZ_IR_Rad;
      var lastReadingGreen = ((CalDataSet)mycubeData).GetSingleMeasure(CubeCollection.PackTo32Bit(lowestlevel, highestlevel, lowestlevel)).XYZ_IR_Rad;
      var lastReadingBlue = ((CalDataSet)mycubeData).GetSingleMeasure(CubeCollection.PackTo32Bit(lowestlevel, lowestlevel, highestlevel)).XYZ_IR_Rad;

      list.Add(blackReading);

      var lastReading = blackReading;
      // Each channel's previous-level reading starts at black, so the first comparison is against
      // black.
      var lastReadingRed1 = blackReading;
      var lastReadingGreen1 = blackReading;
      var lastReadingBlue1 = blackReading;

      for (var i = 1; i < levels.Length; i++)
      {
        var level = levels[i];

        var thisReading = ((CalDataSet)mycubeData).GetSingleMeasure(CubeCollection.PackTo32Bit(level, level, level)).XYZ_IR_Rad;
        var thisReadingRed = ((CalDataSet)mycubeData).GetSingleMeasure(CubeCollection.PackTo32Bit(level, lowestlevel, lowestlevel)).XYZ_IR_Rad;
        var thisReadingGreen = ((CalDataSet)mycubeData).GetSingleMeasure(CubeCollection.PackTo32Bit(lowestlevel, level, lowestlevel)).XYZ_IR_Rad;
        var thisReadingBlue = ((CalDataSet)mycubeData).GetSingleMeasure(CubeCollection.PackTo32Bit(lowestlevel, lowestlevel, level)).XYZ_IR_Rad;

        list.Add(thisReading);
        list.Add(thisReadingRed);
        list.Add(thisReadingGreen);
        list.Add(thisReadingBlue);

        isMonotonic &= VerifyMonotonicPoints(GamutColor.ALL, (int)level, (XYZ_xy)whiteReading, (XYZ_xy)lastReading, (XYZ_xy)thisReading);
        isMonotonic &= VerifyMonotonicPoints(GamutColor.RED, (int)level, (XYZ_xy)lastReadingRed, (XYZ_xy)lastReadingRed1, (XYZ_xy)thisReadingRed);
        isMonotonic &= VerifyMonotonicPoints(GamutColor.GREEN, (int)level, (XYZ_xy)lastReadingGreen, (XYZ_xy)lastReadingGreen1, (XYZ_xy)thisReadingGreen);
        isMonotonic &= VerifyMonotonicPoints(GamutColor.BLUE, (int)level, (XYZ_xy)lastReadingBlue, (XYZ_xy)lastReadingBlue1, (XYZ_xy)thisReadingBlue);

        // Advanced only after the checks, so the next level is compared with this one.
        lastReading = thisReading;
        lastReadingRed1 = thisReadingRed;
        lastReadingGreen1 = thisReadingGreen;
        lastReadingBlue1 = thisReadingBlue;

        // Each level adds four packed (r, g, b) keys: gray plus the red, green and blue ramps,
        // each at that level over the lowest level.
        this.dictReadings_AMS2.Add(CubeCollection.PackTo32Bit(level, level, level), thisReading);
        this.dictReadings_AMS2.Add(CubeCollection.PackTo32Bit(level, lowestlevel, lowestlevel), thisReadingRed);
        this.dictReadings_AMS2.Add(CubeCollection.PackTo32Bit(lowestlevel, level, lowestlevel), thisReadingGreen);
        this.dictReadings_AMS2.Add(CubeCollection.PackTo32Bit(lowestlevel, lowestlevel, level), thisReadingBlue);
      }

      // Also stored on the field so GetAMSMeasurementResult can report it.
      this.isMonotonicRamps = isMonotonic;

      return list.ToArray();
    }

    /// <summary>
    /// Ignores the reading and always marks the minimum peak as met.
    /// </summary>
    protected override void VerifyMaxRead(XYZ_xy maxRead)
    {
      this.MinPeakMet = true;
    }

    /// <summary>
    /// Accepts any readings at any backlight level.
    /// </summary>
    protected override bool ValidateWRGB(XYZ_xy[] wrgb, double backlightLevel)
    {
      return true;
    }
  }
}
