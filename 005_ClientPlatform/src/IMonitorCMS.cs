using System.ComponentModel;

namespace ClientPlatform
{
    /// <summary>
    /// Base CMS interface for CAST IRON displays.
    /// Different interfaces exist for specific capabilities
    /// </summary>
    public interface IMonitorCMS : INotifyPropertyChanged
    {
        /// <summary>
        /// Is the User CMS setting enabled
        /// </summary>
        bool UserCMSEnabled { get; set; }

        /// <summary>
        /// An immutable populated gamma ramp of the monitor default
        /// </summary>
        RAMP DefaultGammaRamp { get; }

        /// <summary>
        /// An immutable gamma ramp which represents the currently active user set gamma ramp of monitor
        /// </summary>
        RAMP UserGammaRamp { get; }

        /// <summary>
        /// Set a new UserGammaRamp last to last for the duration of the software session
        /// </summary>
        /// <param name="userRamp">New user gamma ramp</param>
        /// <param name="SaveToDB">If the new UG is in memory then use DB else set to database</param>
        /// <returns></returns>
        bool SetUserGammaRamp(RAMP userRamp, bool SaveToDB);

        /// <summary>
        /// If false will not expose a slider ui element. Not be used to save out matrix values
        /// </summary>
        bool SupportsMatrix { get; }

        /// <summary>
        /// Color column major 3x3 matrix. 
        /// </summary>
        MatrixCMS UserMatrix { get; }

        /// <summary>
        /// Set new User matrix for 
        /// </summary>
        /// <param name="userMatrix"></param>
        /// <param name="SaveToDB"></param>
        /// <returns></returns>
        bool SetUserMatrix(MatrixCMS userMatrix, bool SaveToDB);
    }
}
