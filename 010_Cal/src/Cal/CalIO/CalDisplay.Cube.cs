using System.Linq;
using CalAppPlatform;
namespace Cal.CalIO
{
	public partial class CalDisplay
	{
		/// <summary>
		/// The display's own 3D LUT (null when it has none) and the 3D LUT points an auto-calibration
		/// sets, on the display's cube grid (null when it has none).
		/// </summary>
		public CubeLUT_Control Cube_LUT
		{
			get
			{
				if (cube_LUT == null && NativeCubeDataPoints != null)
				{
					cube_LUT = new CubeLUT_Control_DDC(this, NativeCubeDataPoints.DataPoint_8Bit_BitArray.GetActiveBitIndexesAsShorts(), true);
				}
				return cube_LUT;
			}
		}
		private CubeLUT_Control cube_LUT;

		public CubeLUT_Control_Virtual AutoCalPoints { get; set; }

		/// <summary>
		/// Interpolates the auto-calibration's points into the pattern LUT, so the patterns show
		/// the display as corrected so far; the ramps give the code range the points cover. The
		/// LUT is rebuilt when the points were just updated or have changed since.
		/// </summary>
		public void InterpolateSource_3D_LUT(ushort[] luminanceRamps, ushort[] chromaRamps, bool pointsUpdated, string ioMessage)
		{
			if (!pointsUpdated && !AutoCalPoints.RequiredInterpolation)
			{
				return;
			}
			ushort[] levels = luminanceRamps.Concat(chromaRamps).ToArray();
			Pattern3DLUT.SplineToAccess = new Adaptive3dSpline(AutoCalPoints.LUT.Values, levels.Min(), levels.Max(), AutoCalPoints.Is8Bit, IsVideo,
				InitedFrom.DisplayInfo.Setup.GSInterpolation, ioMessage);
			AutoCalPoints.RequiredInterpolation = false;
		}

		/// <summary>
		/// Writes the auto-calibration's points into the display's 3D LUT. Unless the virtual LUT
		/// is kept, the patterns go back to unity, as the display now corrects itself.
		/// </summary>
		public void Write_3DLUT_FromAutoCal(bool persistVirtualLUT, string ioMessage)
		{
			foreach (CubeLUT_Point point in AutoCalPoints.LUT.Values)
			{
				Set_3D_LutVal(point.LutspaceIndex, point.Red, point.Green, point.Blue, false);
			}
			display.WriteThreeDLut();
			if (!persistVirtualLUT)
			{
				Pattern3DLUT.Clear();
			}
		}
	}
}
