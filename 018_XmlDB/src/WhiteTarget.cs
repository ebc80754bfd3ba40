/*
 * Extends the chromaticity pair with a named white point. Its setter fills x and y from the
 * WhitePoints table for every choice except Custom, which keeps the coordinates already set.
 */
using System.Xml.Serialization;
using Cal.CalIO;
using ClientPlatform;

namespace XmlDB
{
	public class WhiteTarget : ChromaticityTarget, IWhiteTarget
	{
		private WhitePointTargets _WhitePoint;

		public WhiteTarget()
		{
		}

		public WhiteTarget(IWhiteTarget sourceTarget)
		{
			// Writing the backing field skips the lookup, so the source's x and y are kept
			// exactly, even for named points.
			this._WhitePoint = sourceTarget.WhitePoint;
			this.x = sourceTarget.x;
			this.y = sourceTarget.y;
		}

		#region WhitePoint
		[XmlAttribute]
		public WhitePointTargets WhitePoint
		{
			get { return _WhitePoint; }
			set
			{
				if (value != WhitePointTargets.Custom)
				{
					var whitePoints = WhitePoints.GetWhitePoint(value);
					this.x = whitePoints.x;
					this.y = whitePoints.y;
				}
				this._WhitePoint = value;
				// This is raised even when the value is unchanged.
				this.OnPropertyChanged("WhitePoint");
			}
		}
		#endregion
	}
}
