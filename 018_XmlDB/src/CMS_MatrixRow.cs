/*
 * Holds one matrix row as three doubles written as XML attributes; the empty constructor leaves
 * all three at zero for the serializer.
 */
using System.Xml.Serialization;

namespace XmlDB
{
	public class CMS_MatrixRow
	{
		public CMS_MatrixRow()
		{
		}

		public CMS_MatrixRow(double red, double green, double blue)
		{
			this.Red = red;
			this.Green = green;
			this.Blue = blue;
		}

		[XmlAttribute]
		public double Red;
		[XmlAttribute]
		public double Green;
		[XmlAttribute]
		public double Blue;
	}
}
