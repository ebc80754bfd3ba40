/*
 * Holds a 3D lookup-table profile in XML form: a list of grid sizes, a list of profile points, and
 * MinY, MaxY and IsAbsolute attributes. Each point keeps a packed colorspace index and linear X,
 * Y, Z values, and writes all four into one Base64 attribute "d" through Data. The XML serializer
 * ignores every other point property. The PQ-encoded XYZ, the x and y chromaticity and the
 * per-channel RGB indices are all computed on each read from the stored Index and X, Y, Z.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Valmenex.LorneBex
{
	public class Gamut3DLut_XML
	{
		/// <summary>
		/// LutBased_RGB_XYZ passes this array unchanged to SimpleFixedGridInterpolation along with
		/// the points.
		/// </summary>
		[XmlArray()]
		[XmlArrayItem("ProfileGrid")]
		public ushort[] GridPoints { get; set; }

		[XmlArray()]
		[XmlArrayItem("ProfilePoint")]
		public Gamut3DLut_Point_XML[] ProfileData { get; set; }

		[XmlAttribute()]
		public bool IsAbsolute { get; set; }

		/// <summary>
		/// LutBased_RGB_XYZ gives MinY and MaxY to the creation gamma's OETF as its luminance
		/// range.
		/// </summary>
		[XmlAttribute()]
		public double MinY { get; set; }

		[XmlAttribute()]
		public double MaxY { get; set; }

	}

	// This currently maps an XYZ point back to the Colorspace Index 
	public class Gamut3DLut_Point_XML : IXYZ, IEquatable<IXYZ>
	{
		/// <summary>
		/// Packed index; RedIndex, GreenIndex and BlueIndex each unpack the whole value again
		/// through Colorspace.DecodeIndexRGB.
		/// </summary>
		[XmlIgnore]
		public UInt64 Index { get; set; }

		[XmlIgnore]
		public double X { get; set; }
		[XmlIgnore]
		public double Y { get; set; }
		[XmlIgnore]
		public double Z { get; set; }
		/// <summary>
		/// The PQ_ accessors convert between the stored nits and a PQ percentage through
		/// Gamma_ST2084, so a value set through PQ_X is stored in X as nits.
		/// </summary>
		[XmlIgnore]
		public double PQ_X
		{
			get
			{
				return Gamma_ST2084.NitsToPQPerc(X);
			}

			set
			{
				X = Gamma_ST2084.PQPercToNits(value);
			}
		}
		[XmlIgnore]
		public double PQ_Y
		{
			get
			{
				return Gamma_ST2084.NitsToPQPerc(Y);
			}

			set
			{
				Y = Gamma_ST2084.PQPercToNits(value);
			}
		}
		[XmlIgnore]
		public double PQ_Z
		{
			get
			{
				return Gamma_ST2084.NitsToPQPerc(Z);
			}

			set
			{
				Z = Gamma_ST2084.PQPercToNits(value);
			}
		}

		[XmlIgnore]
		public double x
		{
			get
			{
				double nFactor, xValue, yValue;

				Formulas.xyz(X, Y, Z, out xValue, out yValue, out nFactor); // get our normalized x values
				return xValue;
			}
		}

		[XmlIgnore]
		public double y
		{
			get
			{
				double nFactor, xValue, yValue;

				Formulas.xyz(X, Y, Z, out xValue, out yValue, out nFactor); // get our normalized y values
				return yValue;
			}
		}

		/// <summary>
		/// Reading encodes Index, X, Y, Z; assigning decodes them. Deserialization therefore fills
		/// the whole point from this one attribute.
		/// </summary>
		[XmlAttribute("d")]
		public string Data
		{
			get
			{
				return this.EncodeBase64();
			}
			set
			{
				this.SetFromBase64(value);
			}
		}

		public Gamut3DLut_Point_XML() { }

		// needed for Bootstrap creation
		public Gamut3DLut_Point_XML(UInt64 colorspaceIndex)
		{
			Index = colorspaceIndex;
		}
		public Gamut3DLut_Point_XML(IXYZ rawData, UInt64 colorspaceIndex)
		{
			this.Index = colorspaceIndex;

			this.X = rawData.X;
			this.Y = rawData.Y;
			this.Z = rawData.Z;
		}

		/// <summary>
		/// Compares X, Y, Z exactly and ignores Index. After a Data round trip the values are
		/// single precision, so a point may not equal its source.
		/// </summary>
		public bool Equals(IXYZ other)
		{
			if (other == null)
			{
				return false;
			}
			return (this.X == other.X && this.Y == other.Y && this.Z == other.Z);
		}

		[XmlIgnore]
		public ushort RedIndex
		{
			get
			{
				ushort redIndex, greenIndex, blueIndex;

				Colorspace.DecodeIndexRGB(this.Index, out redIndex, out greenIndex, out blueIndex);
				return redIndex;
			}
		}

		[XmlIgnore]
		public ushort GreenIndex
		{
			get
			{
				ushort redIndex, greenIndex, blueIndex;

				Colorspace.DecodeIndexRGB(this.Index, out redIndex, out greenIndex, out blueIndex);
				return greenIndex;
			}
		}

		[XmlIgnore]
		public ushort BlueIndex
		{
			get
			{
				ushort redIndex, greenIndex, blueIndex;

				Colorspace.DecodeIndexRGB(this.Index, out redIndex, out greenIndex, out blueIndex);
				return blueIndex;
			}
		}

		/// <summary>
		/// Wraps the stored linear X, Y, Z, not the PQ_ values.
		/// </summary>
		[XmlIgnore]
		public XYZ PQ_XYZ
		{
			get
			{
				return new XYZ(X, Y, Z);
			}
		}


		// layout as XML is quite fragile, and headers aren't supported for XML VIdeoPatterns
		// so encoding in Base64 avoids these concerns
		private string EncodeBase64()
		{
			// Layout: the 8-byte Index, then X, Y, Z each narrowed to a 4-byte float, 20 bytes in
			// all, in BitConverter's machine byte order. SetFromBase64 reads at offsets 0, 8, 12
			// and 16.
			var byteList = new List<byte>();

			byteList.AddRange(BitConverter.GetBytes(this.Index));
			byteList.AddRange(BitConverter.GetBytes((Single)this.X));
			byteList.AddRange(BitConverter.GetBytes((Single)this.Y));
			byteList.AddRange(BitConverter.GetBytes((Single)this.Z));

			return Convert.ToBase64String(byteList.ToArray());
		}

		private void SetFromBase64(string data)
		{
			var bytes = Convert.FromBase64String(data);

			// Any other length throws before any field is changed.
			if (bytes.Length != 20)     // sizeof(UInt64) + 3 * sizeof(Single)
			{
				throw new Exception("Data length does not match expected length");
			}
			this.Index = BitConverter.ToUInt64(bytes, 0);
			this.X = BitConverter.ToSingle(bytes, 8);
			this.Y = BitConverter.ToSingle(bytes, 12);
			this.Z = BitConverter.ToSingle(bytes, 16);
		}
	}
}
