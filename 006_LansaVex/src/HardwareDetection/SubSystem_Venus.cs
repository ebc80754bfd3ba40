/*
 * Fixed settings chosen when a product name equals "8611" or "860F".
 */
namespace LansaVex.HardwareDetection
{
	public class SubSystem_Venus : ISubSystem
	{
		public string Name {
			get { return "Venus";}
		}

		public string DCCheck {
			get { return "8611";}
		}

		public string SystemBoardId {
			get { return "860F";}
		}

		public bool IsDarkTheme {
			get { return true;}
		}

		public bool IsBuildInSensor {
			get { return true; }
		}

		public BrightnessLevels BrightnessLevels {
			get { return new BrightnessLevels( 500, 200, 100, 48 );}
		}

		public Cal.CalIO.FactoryTargets FactoryTargets {
			get {
				// Built fresh on each read; identical to Vortex's targets apart from the Name
				// argument.
				return new Cal.CalIO.FactoryTargets( .652, .328, .205, .715, .147, .0565, .03, 510, 1100, Name );
			}
		}

		public int? Again {
			get { return 4; }
		}

		public int? Atime {
			get {  return 143; }
		}

		public int? C6EDR {
			// Only C6EDR and the IDs set Venus apart from Vortex; every other non-null C6EDR is
			// 95.
			get { return 162; }
		}
		public override string ToString()
		{
			return Name;
		}
	}
}
