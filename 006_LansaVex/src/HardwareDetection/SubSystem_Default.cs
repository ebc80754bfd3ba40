/*
 * Fallback settings that GetSubSystem returns when no listed subsystem matches; it is not in the
 * SupportedHardware list itself.
 */
namespace LansaVex.HardwareDetection
{
	public class SubSystem_Default : ISubSystem
	{
		public string Name {
			get { return "Generic";}
		}

		public string DCCheck {
			get { return string.Empty;}
		}

		public string SystemBoardId {
			get { return string.Empty;}
		}

		public bool IsDarkTheme {
			get { return true;}
		}

		public bool IsBuildInSensor {
			get { return false; }
		}

		public BrightnessLevels BrightnessLevels {
			// Same presets as Telsalor, 400, 260, 100 and 50.
			get { return new BrightnessLevels( 400, 260, 100, 50 );}
		}

		public Cal.CalIO.FactoryTargets FactoryTargets {
			// Null, as are Again, Atime and C6EDR, so callers must handle missing factory data.
			get { return null; }
		}

		public int? Again {
			get { return null; }
		}

		public int? Atime {
			get { return null; }
		}

		public int? C6EDR {
			get { return null; }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
