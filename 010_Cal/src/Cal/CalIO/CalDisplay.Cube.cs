using CalAppPlatform;
namespace Cal.CalIO
{
	public partial class CalDisplay
	{
		/// <summary>
		/// The display's own 3D LUT (null when it has none) and the 3D LUT points of the running
		/// auto-calibration (null outside one).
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
	}
}
