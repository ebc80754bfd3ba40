/*
 * Display command that reads one gamut color's current luminance, passes it to the parent
 * command's GetChange, and writes the returned value back to the display.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
	class SetGamutLuminanceIOCommand : IDisplayIOCommand
	{
		#region IDisplayIOCommand Members

		private GamutColor color;
		private SetGamutLuminanceCommand parent;

		public bool IsLongRunning
		{
			get
			{
				return false;
			}
		}

		public SetGamutLuminanceIOCommand(GamutColor color, SetGamutLuminanceCommand parent)
		{
			this.color = color;
			this.parent = parent;
		}

		public void Execute(CalDisplay myDisplay)
		{
			double oldLum = myDisplay.GetGamutLuminance(color);
			double change = parent.GetChange(oldLum);
			myDisplay.SetGamutLuminance(color, change, true);
		}

		#endregion
	}
}
