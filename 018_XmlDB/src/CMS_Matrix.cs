/*
 * Stores a 3×3 colour matrix as three CMS_MatrixRow rows named Red, Green and Blue, so
 * XmlSerializer writes each row as an element carrying attribute values. GetMatrix and the
 * double[,] constructor convert to and from a row-major array, and both constructors fall back to
 * the identity matrix.
 */
using System.Xml.Serialization;

namespace XmlDB
{
	public class CMS_Matrix
	{
		public CMS_Matrix()
		{
			this.Red = new CMS_MatrixRow(1.0, 0.0, 0.0);
			this.Green = new CMS_MatrixRow(0.0, 1.0, 0.0);
			this.Blue = new CMS_MatrixRow(0.0, 0.0, 1.0);
		}

		public CMS_Matrix(double[,] matrix)
		{
			if (matrix == null)
			{
				this.Red = new CMS_MatrixRow(1.0, 0.0, 0.0);
				this.Green = new CMS_MatrixRow(0.0, 1.0, 0.0);
				this.Blue = new CMS_MatrixRow(0.0, 0.0, 1.0);
			}
			else
			{
				// Only the top-left 3×3 block is read; an array smaller than 3×3 throws
				// IndexOutOfRangeException.
				this.Red = new CMS_MatrixRow(matrix[0, 0], matrix[0, 1], matrix[0, 2]);
				this.Green = new CMS_MatrixRow(matrix[1, 0], matrix[1, 1], matrix[1, 2]);
				this.Blue = new CMS_MatrixRow(matrix[2, 0], matrix[2, 1], matrix[2, 2]);
			}
		}

		public double[,] GetMatrix()
		{
			// Row r of the result comes from the r-th row object, so [1,0] is Green.Red; a new
			// array is built on each call.
			return new double[3, 3]
				{
					{this.Red.Red, this.Red.Green, this.Red.Blue},
					{this.Green.Red, this.Green.Green, this.Green.Blue},
					{this.Blue.Red, this.Blue.Green, this.Blue.Blue}
				};
		}

		[XmlElement]
		public CMS_MatrixRow Red { get; set; }

		[XmlElement]
		public CMS_MatrixRow Green { get; set; }

		[XmlElement]
		public CMS_MatrixRow Blue { get; set; }
	}
}
