/*
 * Fixed settings returned by SupportedHardware when a product name equals "842F" or "842D".
 */
namespace LansaVex.HardwareDetection
{
	public class SubSystem_Armorhide : ISubSystem
	{
		public string Name {
			get { return "ArmorHide";}
		}

		public string SystemBoardId {
			get { return "842D";}
		}

		public string DCCheck {
			get { return "842F";}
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
				// A new FactoryTargets is built on every read; this set, ending 0.02, 340, 900, is
				// unique to Armorhide.
				return new Cal.CalIO.FactoryTargets( .652, .328, .205, .715, .147, .0565, .02, 340, 900, Name );
			}
		}

		/// <summary>
		/// Again, Atime and C6EDR equal AnchorBay's.
		/// </summary>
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
