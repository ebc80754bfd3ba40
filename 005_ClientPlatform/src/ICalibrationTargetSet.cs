using Cal.CalIO;

namespace ClientPlatform
{
    /// <summary>
    /// The targets of one calibration preset.
    /// </summary>
    public interface ICalibrationTargetSet : System.ComponentModel.INotifyPropertyChanged
    {
        string Name { get; set; }
        int ProfileID { get; set; }
        bool UseNativeGamut { get; set; }
        IWhiteTarget White { get; set; }
        GamutPrimarySet GamutTarget { get; set; }
        GammaFormulas EOTF { get; set; }
        double Gamma { get; set; }
        double TargetNits { get; set; }
        CalibrationIntent Intent { get; set; }
        uint BacklightCalibrationTime { get; set; }
        void CopyTargetsFrom(ICalibrationTargetSet targetSet);
        void SetOptions(IOptions options);
    }
}
