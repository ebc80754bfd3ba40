/*
 * Holds a 256-entry, 16-bit gamma ramp per channel that XmlSerializer writes as r, g and b item
 * lists, with the identity curve as the default. It converts to the API-facing RAMP type using
 * fresh arrays, and to a flat byte buffer. It can also be built from any IRamp by cloning that
 * ramp's arrays, so no array is shared with the source.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ClientPlatform;

namespace XmlDB
{
	public class GammaRamp : IRamp
	{
		private const int rampSize = 256;

		public GammaRamp()
		{
			this.Red = new UInt16[rampSize];
			this.Green = new UInt16[rampSize];
			this.Blue = new UInt16[rampSize];

			// Entry i is round(65535·i/255), the identity ramp: i=255 gives 65535.
			for (int i = 0; i < rampSize; i++)
			{
				// Because 65535 = 255·257, each entry is exactly 257·i; for example, i=128 gives
				// 32896.
				this.Red[i] = (UInt16) (Math.Round(((UInt16.MaxValue)*(i))/255.0));
				this.Green[i] = (UInt16)(Math.Round(((UInt16.MaxValue) * (i)) / 255.0));
				this.Blue[i] = (UInt16)(Math.Round(((UInt16.MaxValue) * (i)) / 255.0));
			}
		}

		public GammaRamp(IRamp source)
		{
			this.Red = (UInt16[])source.Red.Clone();
			this.Green = (UInt16[])source.Green.Clone();
			this.Blue = (UInt16[])source.Blue.Clone();
		}

		[XmlArray]
		[XmlArrayItem("r")]
		public UInt16[] Red { get; set; }

		[XmlArray]
		[XmlArrayItem("g")]
		public UInt16[] Green { get; set; }

		[XmlArray]
		[XmlArrayItem("b")]
		public UInt16[] Blue { get; set; }

		public byte[] ToBytes()
		{
			var bytes = new List<Byte>();
			// Channels are laid out red, green, blue, and each entry takes two bytes in
			// BitConverter's machine byte order, so a 256-entry ramp gives 1536 bytes; the length
			// follows the arrays, not rampSize.
			bytes.AddRange(ArrayToBytes(this.Red));
			bytes.AddRange(ArrayToBytes(this.Green));
			bytes.AddRange(ArrayToBytes(this.Blue));
			return bytes.ToArray();
		}

		public RAMP GetRamp()
		{
			var ramp = new RAMP();
			ramp.Red = new UInt16[rampSize];
			ramp.Green = new UInt16[rampSize];
			ramp.Blue = new UInt16[rampSize];
			// Exactly 256 entries are copied; a stored array shorter than that makes Array.Copy
			// throw ArgumentException.
			Array.Copy(this.Red,ramp.Red, rampSize);
			Array.Copy(this.Green, ramp.Green, rampSize);
			Array.Copy(this.Blue, ramp.Blue, rampSize);
			return ramp;
		}

		private static List<byte> ArrayToBytes(UInt16[] rampSection)
		{
			var results = new List<byte>();
			for (int n = 0; n < rampSection.Length; n++)
			{
				results.AddRange(BitConverter.GetBytes(rampSection[n]));
			}
			return results;
		}
	}
}
