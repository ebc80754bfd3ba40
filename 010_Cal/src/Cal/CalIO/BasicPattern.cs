namespace Cal.CalIO
{
	using CalBinding;
	using CalAppPlatform;

	/// <summary>
	/// Creates a basic pattern using the specified type of pattern and additional parameters. 
	/// </summary>
	public class BasicPattern : ISourcePatternCommandV4
	{
		/// <summary>
		/// Changing Color or Level recomputes RedLevel, GreenLevel and BlueLevel.
		/// </summary>
		private GamutColor _Color;
		private int _Level;

		/// <summary>
		/// Initializes an instance of BasicPattern class.
		/// </summary>
		/// <param name="is8Bit">Indicates whether the instance is 8-bit or 10-bit.</param>
		/// <param name="isVideoLevel">Indicates whether the instance is video or full level.</param>
		public BasicPattern(bool is8Bit, bool isVideoLevel)
		{
			this.IsVideoLevel = isVideoLevel;
			this.Is8Bit = is8Bit;
		}

		/// <summary>
		/// Gets or sets a value of type GamutColor representing the 
		/// pattern color.
		/// </summary>
		public GamutColor Color
		{
			get { return _Color; }
			set 
			{
				_Color = value;
				UpdateRGB();
			}
		}

		/// <summary>
		/// Gets or sets the luminance level of the pattern.
		/// </summary>
		public int Level
		{
			get { return _Level; }
			set
			{
				_Level = value;
				UpdateRGB();
			}
		}

		/// <summary>
		/// Gets the type of the pattern.
		/// </summary>
		public SourcePatternType PatternType
		{
			get { return SourcePatternType.StandardCommandV4; }
		}

		/// <summary>
		/// Gets the meta pattern generation command.
		/// </summary>
		public string MetaCommand
		{
			get { return GetCommand(); }
		}

		/// <summary>
		/// Gets the pattern generation command.
		/// </summary>
		public string Command
		{
			get { return GetCommand(); }
		}

		/// <summary>
		/// Gets a value indicating whether the instance is 8-bit or 10-bit.
		/// </summary>
		public bool Is8Bit
		{
			get; set;
		}

		/// <summary>
		/// Gets a value indicating whether the pattern is video or full level.
		/// </summary>
		public bool IsVideoLevel
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the command window size.
		/// </summary>
		public int CommandWindowSize
		{
			get; set;
		}

		/// <summary>
		/// Gets the red level of the pattern.
		/// </summary>
		public int RedLevel
		{
			get; private set;
		}

		/// <summary>
		/// Gets the green level of the pattern.
		/// </summary>
		public int GreenLevel
		{
			get; private set;
		}

		/// <summary>
		/// Gets the blue level of the pattern.
		/// </summary>
		public int BlueLevel
		{
			get; private set;
		}

		public bool IsGamut
		{
			get; set;
		}

		/// <summary>
		/// The command is the colour letter followed by W, for example Red gives "RW"; a colour
		/// without a case gives "W".
		/// </summary>
		private string GetCommand()
		{
			var retVal = "W";
			switch (this.Color)
			{
				case GamutColor.White:
				case GamutColor.ReferenceWhite:
					retVal = "W" + retVal;
					break;
				case GamutColor.Red:
					retVal = "R" + retVal;
					break;
				case GamutColor.Green:
					retVal = "G" + retVal;
					break;
				case GamutColor.Blue:
					retVal = "B" + retVal;
					break;
				case GamutColor.Cyan:
					retVal = "C" + retVal;
					break;
				case GamutColor.Magenta:
					retVal = "M" + retVal;
					break;
				case GamutColor.Yellow:
					retVal = "Y" + retVal;
					break;
			}
			return retVal;
		}

		#region ISourcePattern Members

		/// <summary>
		/// Gets a value indicating whether the pattern is specialty or not.
		/// </summary>
		public bool IsSpecialty
		{
			get { return false; }
		}

		public string PatternName { get; set; }
		public double MinY { get; set; }
		public double MaxY { get; set; }

		#endregion

		private void UpdateRGB()
		{
			int r = 0, g = 0, b = 0;
			// Channels not lit by the colour are set to the 0% level for the current bit depth and
			// range.
			int bitOff = Utility.GetBitFromPercent(0.0, this.Is8Bit, this.IsVideoLevel);
			switch (this.Color)	
			{
				case GamutColor.Red:
					r = this.Level;
					g = bitOff;
					b = bitOff;
					break;
				case GamutColor.Green:
					r = bitOff;
					g = this.Level;
					b = bitOff;
					break;
				case GamutColor.Blue:
					r = bitOff;
					g = bitOff;
					b = this.Level;
					break;
				case GamutColor.Cyan:
					r = bitOff;
					g = this.Level;
					b = this.Level;
					break;
				case GamutColor.Magenta:
					r = this.Level;
					g = bitOff;
					b = this.Level;
					break;
				case GamutColor.Yellow:
					r = this.Level;
					g = this.Level;
					b = bitOff;
					break;
				case GamutColor.White:
				case GamutColor.ReferenceWhite:
					r = this.Level;
					g = this.Level;
					b = this.Level;
					break;
				default:
					// Colours without a case leave the three levels as they were.
					return;
			}

			RedLevel = r;
			GreenLevel = g; 
			BlueLevel = b;
		}
	}
}
