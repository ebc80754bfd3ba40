using CalAppPlatform;

namespace Cal.CalIO {
    /// <summary>
    /// Default display description: D65 gamut, power gamma 2.2, with Y and LUT levels from 0 to
    /// 100%.
    /// </summary>
    public struct Required_DE_Elements {
		/// <summary>
		/// The native gamut of the display
		/// </summary>
		public CalGamut NativeGamut { get; set; }
		/// <summary>
		/// The native gamma of the display
		/// </summary>
		public IGammaFormula Gamma { get; set; }
		/// <summary>
		/// For a video range of (4,940) set to (4,60) or (-3.75%, 113.9%)
		/// </summary>
		public double MinY { get; set; }
		/// For a video range of (4,940) set to (940,60) or (4%, 100%)
		public double MaxY { get; set; }
		/// <summary>
		/// For a video range of (4,940) set to (64,936) or (3.95%, 100.3%)
		/// </summary>
		public double LutBlack { get; set; }
		/// For a video range of (4,940) set to (940,936) or (4%, 100%)
		public double LutRefWhite { get; set; }

		public Required_DE_Elements(bool is8Bit, bool isVideo) : this() {
			NativeGamut = CalGamut.GetD65();
			Gamma = new GammaPower() {
				Exponent = 2.2
			};
			MinY = 0;
			MaxY = 100;
			LutBlack = 0;
			LutRefWhite = 100;

			// For video range, black and white are mapped to code values at video levels and then
			// read back as full-range percentages, so LutBlack and LutRefWhite end up at the video
			// levels.
			if (isVideo) {
				var videoWhite = 100;
				var videoBlack = 0;
				var refBlack = (ushort)Utility.GetBitFromPercent(videoBlack, is8Bit, isVideo);
				var refWhite = (ushort)Utility.GetBitFromPercent(videoWhite, is8Bit, isVideo);

				LutBlack = Utility.GetPercentActualFromBit(refBlack, is8Bit, false);
				LutRefWhite = Utility.GetPercentActualFromBit(refWhite, is8Bit, false);
			}
		}

		/// <summary>
		/// Runs the default constructor first so that LutBlack and LutRefWhite keep their
		/// range-based values; only gamut, gamma and the Y limits are overridden.
		/// </summary>
		public Required_DE_Elements(
			CalGamut nativeGamut,
			IGammaFormula formula,
			double minY,
			double maxY,
			bool is8Bit,
			bool isVideo) : this(is8Bit, isVideo) {
			this.NativeGamut = nativeGamut;
			this.Gamma = formula;
			this.MinY = minY;
			this.MaxY = maxY;
		}
    }
}
