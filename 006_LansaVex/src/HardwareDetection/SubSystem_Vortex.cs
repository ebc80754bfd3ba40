/*
 * Fixed settings chosen when a product name equals "842C" or "842A"; otherwise matches Venus
 * except C6EDR.
 */
namespace LansaVex.HardwareDetection
{
	public class SubSystem_Vortex : ISubSystem
	{
		public string Name {
			get { return "Vortex"; }
		}

		public string DCCheck {
			get { return "842C"; }
		}

		public string SystemBoardId {
			get { return "842A"; }
		}

		public bool IsDarkTheme {
			get { return true; }
		}

		public bool IsBuildInSensor {
			get { return true; }
		}

		public BrightnessLevels BrightnessLevels {
			// Brightness presets 500, 200, 100, 48, shared with Venus and Zigzag.
			get { return new BrightnessLevels( 500, 200, 100, 48 );}
		}

		public Cal.CalIO.FactoryTargets FactoryTargets {
			get {
				// A new FactoryTargets per read, with the same numbers as Venus; Name is passed
				// last.
				return new Cal.CalIO.FactoryTargets( .652, .328, .205, .715, .147, .0565, .03, 510, 1100, Name );
			}
		}

		public int? Again {
			get { return 4; }
		}

		public int? Atime {
			get { return 143; }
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
