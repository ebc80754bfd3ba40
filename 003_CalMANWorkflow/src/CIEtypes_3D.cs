namespace CalMAN_Workflow
{
    /// <summary>
    /// 3D CIE Type Options
    /// RGB Stimulus previously named Gamma
    /// RGB Linear previously named Linear_RGB.
    /// </summary>
	public enum CIEtypes_3D
	{
		/// <summary>
		/// The order differs from the ChartSubType members of the same names, so do not convert
		/// between them by offset.
		/// </summary>
		uv = 0,
        xy,
		ab,
		LUV,
		RGB_Stimulus,
		RGB_Linear,
		XYZ,

	}
}
