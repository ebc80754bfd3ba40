namespace WorkstationUI_WPF
{
  #region usings

  using System;
  using System.Linq;

  using Cal.CalIO;

  #endregion

  /// <summary>
  /// The external C6 meter's half of the built-in sensor calibration: the C6 flow of
  /// FactoryCalCommandHPDCA_C6, with the sensor gain and integration time set by the caller, each
  /// step's progress reported, and the readings handed back as X, Y, Z triples.
  /// </summary>
  public class SensorCalibrationCommandC6 : FactoryCalCommandHPDCA_C6
  {
    #region Constants

    /// <summary>
    /// The integration time the C6 flow starts with.
    /// </summary>
    public const short DefaultATIME = 0xFF;

    #endregion

    #region Fields

    private readonly Action<object> measurementStepProgress;

    #endregion

    #region Constructors and Destructors

    public SensorCalibrationCommandC6(CubeCalibrationParameters legacyInfo, string profilePath, FactoryTargets factoryTargets, Action<object> measurementStepProgress = null) :
      base(legacyInfo, profilePath, factoryTargets)
    {
      this.measurementStepProgress = measurementStepProgress;
    }

    #endregion

    #region Public Properties

    public byte Again
    {
      set { AGAIN = value; }
    }

    public short Atime
    {
      set { ATIME = value; }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Until Completed, this reports not-completed with no data; then the readings as X, Y, Z per
    /// reading, failed when the ramps are not monotonic or no reading was taken.
    /// </summary>
    public ICalibrationResult GetC6MeasurementResult()
    {
      if (Completed)
      {
        var errormessage = string.Empty;
        object result = this.GetResultInternal();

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

        var isSuccess = string.IsNullOrEmpty(errormessage) ? Completed : false;

        return new CalibrationResult(true, isSuccess, errormessage, result);
      }

      return new CalibrationResult(false, false, string.Empty, null);
    }

    #endregion

    public override void SetMeasuredState(CalDisplay display)
    {
      base.SetMeasuredState(display);

      this.measurementStepProgress?.Invoke(StatusMessage.Replace("{r}", ReadsRemaing.ToString()));
    }

    private object GetResultInternal()
    {
      var readings = (this.hpdcaC6Readings == null) ? new XYZ_xy[0] : this.hpdcaC6Readings.Where(r => r != null).ToArray();

      if (readings.Length > 0)
      {
        var result = new double[readings.Length * 3];

        for (var i = 0; i < readings.Length; i++)
        {
          result[i * 3] = readings[i].X;
          result[i * 3 + 1] = readings[i].Y;
          result[i * 3 + 2] = readings[i].Z;
        }
        return result;
      }
      return null;
    }
  }
}
