using Cal.CalIO;
using System.ComponentModel;

namespace ClientPlatform
{
    /// <summary>
    /// CAST IRON uStandards white parameter
    /// </summary>
    public interface IWhiteTarget : IChromaticityTarget, INotifyPropertyChanged
    {
        /// <summary>
        /// Desired white point if white profile is being used none matrix
        /// </summary>
        WhitePointTargets WhitePoint { get; set; }
    }
}
