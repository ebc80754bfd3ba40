/*
 * Fixed settings chosen when a product name equals "8429" or "8427".
 */
namespace LansaVex.HardwareDetection
{
	public class SubSystem_Zigzag : ISubSystem
	{
		public string Name {
			get { return "Zigzag";}
		}

		public string DCCheck {
			get { return "8429";}
		}

		public string SystemBoardId {
			get { return "8427";}
		}

		public bool IsDarkTheme {
			get { return true;}
		}

		public bool IsBuildInSensor {
			get { return false; }
		}

		public BrightnessLevels BrightnessLevels {
			// Differs from Zigzag 360 only in this first preset, 500 versus 450, besides IDs and
			// name.
			get { return new BrightnessLevels( 500, 200, 100, 48 );}
		}

		public Cal.CalIO.FactoryTargets FactoryTargets {
			// No factory targets, Again or Atime, yet C6EDR is set, unlike Telsalor and the
			// fallback.
			get { return null; }
		}

		public int? Again {
			get { return null; }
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
