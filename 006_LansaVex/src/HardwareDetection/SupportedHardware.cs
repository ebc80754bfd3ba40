/*
 * Fixed list of known subsystems, looked up by product name with a fallback to the generic
 * defaults.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace LansaVex.HardwareDetection
{
	public class SupportedHardware : ReadOnlyCollection<ISubSystem>
	{
		public static ISubSystem GetSubSystem( string productName )
		{
			// Case-sensitive match on either ID in list order; "842D" returns Armorhide, while
			// "842d" or null falls back to a new SubSystem_Default.
			return Items.FirstOrDefault( i => i.DCCheck == productName || i.SystemBoardId == productName) ?? DefaultSubSystem;
		}

		private SupportedHardware() : base( new ISubSystem[]{ new SubSystem_Telsalor(), new SubSystem_Zigzag360(), new SubSystem_Zigzag(), new SubSystem_Vortex(), new SubSystem_Armorhide(), new SubSystem_Venus(), new SubSystem_AnchorBay()} )
		{}
		private static ISubSystem DefaultSubSystem {
			get {return new SubSystem_Default();}
		}
		public static SupportedHardware Items = new SupportedHardware();
	}
}
