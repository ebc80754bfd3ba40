/*
 * Fixed settings chosen when a product name equals "824D" or "824C"; first in the
 * SupportedHardware list.
 */
namespace LansaVex.HardwareDetection
{
	public class SubSystem_Telsalor : ISubSystem
	{
		public string Name {
			get { return "Telsalor"; }
		}

		public string DCCheck {
			get { return "824D"; }
		}

		public string SystemBoardId {
			get { return "824C"; }
		}

		public bool IsDarkTheme {
			get { return true; }
		}

		public bool IsBuildInSensor {
			get { return false; }
		}

		public BrightnessLevels BrightnessLevels {
			get { return new BrightnessLevels( 400, 260, 100, 50 );}
		}

		/// <summary>
		/// No built-in sensor; factory targets, Again, Atime and C6EDR are all null, as in the
		/// fallback.
		/// </summary>
		public Cal.CalIO.FactoryTargets FactoryTargets {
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
