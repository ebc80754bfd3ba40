/*
 * Fixed settings for the AnchorBay subsystem; SupportedHardware returns it when a product name
 * equals "110F" or "787F".
 */
namespace LansaVex.HardwareDetection
{
	public class SubSystem_AnchorBay : ISubSystem
	{
		public string Name {
			get { return "AnchorBay"; }
		}

		public string DCCheck {
			get { return "110F";}
		}

		public string SystemBoardId {
			get { return "787F";}
		}

		public bool IsDarkTheme {
			get { return true;}
		}

		public bool IsBuildInSensor {
			get { return true; }
		}

		public BrightnessLevels BrightnessLevels {
			get { return new BrightnessLevels( 350, 200, 100, 48 );}
		}

		public Cal.CalIO.FactoryTargets FactoryTargets {
			get {
				// Each read builds a new FactoryTargets, passing Name last; the values differ from
				// Armorhide's, though brightness, Again, Atime and C6EDR match.
				return new Cal.CalIO.FactoryTargets( .671, .335, .212, .729, .142, .0565, .05, 236, 923, Name );
			}
		}

		public int? Again {
			get { return 4; }
		}

		public int? Atime {
			get { return 251; }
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
