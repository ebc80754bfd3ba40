/*
 * Constant data per subsystem; SupportedHardware.GetSubSystem selects one by DCCheck or
 * SystemBoardId.
 */
namespace LansaVex.HardwareDetection
{
	public interface ISubSystem
	{
		string Name { get; }
		string DCCheck { get; }
		string SystemBoardId { get; }

		bool IsDarkTheme { get; }
		bool IsBuildInSensor { get; }

		BrightnessLevels BrightnessLevels { get; }
		Cal.CalIO.FactoryTargets FactoryTargets { get; }
		/// <summary>
		/// Null means no value is supplied.
		/// </summary>
		int? Again { get; }
		int? Atime { get; }
		int? C6EDR { get; }
	}
}
