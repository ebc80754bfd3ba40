/*
 * Fixed settings chosen when a product name equals "8451" or "844F"; the Name contains a space.
 */
namespace LansaVex.HardwareDetection
{
	public class SubSystem_Zigzag360 : ISubSystem
	{
		public string Name {
			get { return "Zigzag 360"; }
		}

		public string DCCheck {
			get { return "8451";}
		}

		public string SystemBoardId {
			get { return "844F";}
		}

		public bool IsDarkTheme {
			get { return true; }
		}

		public bool IsBuildInSensor {
			get { return false; }
		}

		public BrightnessLevels BrightnessLevels {
			// First preset 450 is lower than Zigzag's 500; the other three match.
			get { return new BrightnessLevels( 450, 200, 100, 48 );}
		}

		public Cal.CalIO.FactoryTargets FactoryTargets {
			// Null targets, Again and Atime; only C6EDR is provided.
			get { return null; }
		}

		public int? Again {
			get { return null;             }
		}

		public int? Atime {
			get { return null; }
		}

		public int? C6EDR {
			get { return 95; }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
