/*
 * Builds, serializes and parses a factory display calibration record made of xyY measurements,
 * backlight levels, meter identity, panel serial, station and date. For versions that support AMS,
 * the record also holds a 3x5 sensor matrix with its gain, time and matrix version. The
 * measurement constructors copy data from a calibration command. On the AMS path they also fit the
 * matrix from paired readings and log a Delta E 2000 check on readings kept out of the fit.
 * GetBytes writes a 60-byte header, 6-byte measurements, a backlight block and the optional AMS
 * block, and AddChecksum then fills the size and checksum fields. The byte-array constructor
 * reverses this, rebuilding RGB labels from the version's level tables, and DC_Extensions packs
 * the date into five bytes for both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalIO;
using System.Text;
using CalAppPlatform;

namespace LansaVex
{
	public class FactoryCalData
	{
		public bool amsBypassed { get; set; }

		public const DataStructureVersions DefualtDataVersion = DataStructureVersions.Version1Revision0;
		/// <summary>
		/// Fixed 15 coefficients in the same row-major 3x5 layout as Matrix3x5, assigned when AMS
		/// is bypassed so GetBytes still has 120 bytes to write.
		/// </summary>
		private static readonly double[] dummyMatrix = { 0.017753906093587193, 0.00022901763177360935, 0.0032043579138866713, -0.018123268565021923, 0.00011890927548177056, -0.0024453151714898006, 0.021921141205742345, 0.0010697143137064396, -0.012712805867500093, 0.00011607154877003132, 0.0004443868099323696, -0.0024411609004560773, 0.07016490833853015, -0.016011576242925544, 3.815888970856095e-05 };
		/// <summary>
		/// Three output rows (X, Y, Z) of five coefficients applied to a sensor's X, Y, Z, IR and
		/// Rad, stored row-major so row r occupies indices 5r to 5r+4. Stays null unless the AMS
		/// path or an AMS-version file read fills it.
		/// </summary>
		protected double[] Matrix3x5;

		#region default constructor
		/// <summary>
		/// Leaves DC_Signature at its default, BacklightLevels empty and Matrix3x5 null, so callers
		/// must fill the rest before calling GetBytes.
		/// </summary>
		public FactoryCalData()
		{
			this.amsBypassed = false;
			DC_DataStructVersion = DataStructureVersions.Version1Revision0;
			ColorSpace = FactoryCalCS.xyY;
			Measurements = new List<Facotry_xyY_Measurement>();
		}
		#endregion

		#region ams constructor
		/// <summary>
		/// Copies the colorimeter readings like the other constructors. For AMS-capable versions
		/// that are not bypassed, it then fits the internal sensor matrix against the external
		/// meter. skipLevel picks four readings (gray, red, green and blue at that level) that are
		/// kept out of the fit and used afterwards to check it.
		/// </summary>
		public FactoryCalData(FactoryCalCommandHPDCA_C6 commandData, FactoryCalCommandHPDCA_AMS_2 commandDataAMS2, ushort skipLevel, string panelSerialNum, MeterHardwareResponse meterInfo, MeterHardwareResponse meterInfoAMS, byte stationID, DataStructureVersions dataVersion)
		{
			this.amsBypassed = commandDataAMS2.amsBypassed;
			DC_Signature = DCSignatures.A;
			DC_DataStructVersion = dataVersion;
			ColorSpace = FactoryCalCS.xyY;
			Measurements = new List<Facotry_xyY_Measurement>();

			// Readings keep their order; only x, y and Y are copied into each measurement.
			Measurements.AddRange(
				commandData.AllReadings.Select(point => new Facotry_xyY_Measurement()
				{
					x = point.x,
					y = point.y,
					Y = point.Y
				})
			);

			// Keys use the same packing as the reading dictionaries, in the order gray, red,
			// green, blue; the logging below relies on that order to name each held-out reading.
			List<int> skipLevelsList = new List<int>
			{
				CubeCollection.PackTo32Bit(skipLevel, skipLevel, skipLevel),
				CubeCollection.PackTo32Bit(skipLevel, 0, 0),
				CubeCollection.PackTo32Bit(0, skipLevel, 0),
				CubeCollection.PackTo32Bit(0, 0, skipLevel)
			};

			Dictionary<int, XYZ_xy> dictAms1Skips = new Dictionary<int, XYZ_xy>();
			Dictionary<int, XYZ_IR_Rad> dictAms2Skips = new Dictionary<int, XYZ_IR_Rad>();
			// Key of the full-white reading, whose AMS1 luminance is passed to the Delta E
			// calculation.
			int whiteKey = CubeCollection.PackTo32Bit(255, 255, 255);
			XYZ_xy refWhiteXYZ = new XYZ_xy();


			foreach (double c in commandData.BacklightLevels)
			{
				// The byte cast drops any fractional part of the level.
				BacklightLevels.Add((byte)(c));
			}

			SetMeterParams(meterInfo.Meter.MeterTypeID, out var vendorID, out var deviceID);

			Vendor = vendorID;
			DeviceID = deviceID;

			// If the native serial is not a plain unsigned integer, MeterSerial keeps its default
			// of zero.
			if (uint.TryParse(meterInfo.Meter.NativeMeterSerial, out var serial)) { MeterSerial = serial; }

			PanelSerial = panelSerialNum;
			// Local clock time; GetBytes keeps only year, month, day, hour and minute.
			CalibrationDate = DateTime.Now;

			StationID = stationID;

			#region #9596 enable RGBW for AMS
			
			if (VersionDataPoints.SupportsAms(dataVersion))
			{

					if (amsBypassed == false)
					{
						#region #9596 enable RGBW for AMS (Creation of WhiteRef XYZ Matrix)
						
						this.Matrix3x5 = new double[15];

						int pointListLength;

						int matrixSize;

						// Assumes exactly four AMS readings are held-out skip keys, so 29 readings
						// give 25 fit points, which sizes both flattened arrays.
						pointListLength = commandDataAMS2.hpdcaAmsReadings.Length - 4;

						matrixSize = pointListLength;

						double[] normalXYZ = new double[pointListLength * 3];

						double[] fullXYZIRRad = new double[matrixSize * 5];
                        
						List<XYZ_xy> hpdcaXYZpoints = new List<XYZ_xy>();

						// Skip keys go aside for the check; all other external readings feed the
						// fit in dictionary enumeration order, which pairs point for point with
						// the AMS2 list below.
						foreach (KeyValuePair<int, XYZ_xy> reading in commandData.dictReadings_AMS1)
						{
							if (reading.Key == skipLevelsList[0] 
                                || reading.Key == skipLevelsList[1] 
                                || reading.Key == skipLevelsList[2] 
                                || reading.Key == skipLevelsList[3] 
                                )
							{
								dictAms1Skips.Add(reading.Key, reading.Value);
							}
							else
							{
								hpdcaXYZpoints.Add(reading.Value);
							}

							// Tested separately from the skip keys, so when skipLevel is 255 the
							// white reading is both held out and used as reference white.
							if (reading.Key == whiteKey)
							{
								refWhiteXYZ = reading.Value;
							}
						}

						// Point i occupies indices 3i to 3i+2 as X, Y, Z.
						for (int i = 0; i < hpdcaXYZpoints.Count; i++)
						{
							int j = i * 3;
							normalXYZ[j] = hpdcaXYZpoints[i].X;
							normalXYZ[j + 1] = hpdcaXYZpoints[i].Y;
							normalXYZ[j + 2] = hpdcaXYZpoints[i].Z;
						}

						List<XYZ_IR_Rad> hpdcaAMSpoints = new List<XYZ_IR_Rad>();

						// Same split for the internal sensor, using the ordered dictionary so
						// point i here matches point i of the external list.
						foreach (KeyValuePair<int, XYZ_IR_Rad> reading in commandDataAMS2.dictReadings_AMS2_Ordered)
						{
							if (reading.Key == skipLevelsList[0] 
                                || reading.Key == skipLevelsList[1] 
                                || reading.Key == skipLevelsList[2] 
                                || reading.Key == skipLevelsList[3] 
                                )
							{
								dictAms2Skips.Add(reading.Key, reading.Value);
							}
							else
							{
								hpdcaAMSpoints.Add(reading.Value);
							}
						}

						// Runs to pointListLength rather than the list count, so the list must
						// hold at least that many points; point i fills indices 5i to 5i+4.
						for (int i = 0; i < pointListLength; i++)
						{
							int j = i * 5;
							fullXYZIRRad[j] = hpdcaAMSpoints[i].X;
							fullXYZIRRad[j + 1] = hpdcaAMSpoints[i].Y;
							fullXYZIRRad[j + 2] = hpdcaAMSpoints[i].Z;
							fullXYZIRRad[j + 3] = hpdcaAMSpoints[i].IR;
							fullXYZIRRad[j + 4] = hpdcaAMSpoints[i].Rad;
						}

						// The meter object computes the coefficients and writes them into the
						// 15-element array passed by ref.
						meterInfoAMS.Meter.Calculate3x5Matrix(normalXYZ, fullXYZIRRad, ref this.Matrix3x5);

						#endregion

						amsGain = commandDataAMS2.AGAIN;// storing AMS sensor Gain
						amsTime = commandDataAMS2.ATIME;// storing AMS sensor Time
						amsMatrixVersion = commandData.AMSMatrixVersion;// storing AMS matrix version

					// Applies the fitted matrix to each held-out internal reading and compares it
					// with the external reading under the same key.
					foreach (KeyValuePair<int, XYZ_IR_Rad> ams2 in dictAms2Skips)
					{
						double[] result = new double[3];

						// Row-major product: result[r] sums Matrix3x5[5r + k] times the k-th of X,
						// Y, Z, IR, Rad.
						result[0] = this.Matrix3x5[0] * ams2.Value.X + this.Matrix3x5[1] * ams2.Value.Y + this.Matrix3x5[2] * ams2.Value.Z + this.Matrix3x5[3] * ams2.Value.IR + this.Matrix3x5[4] * ams2.Value.Rad;
						result[1] = this.Matrix3x5[5] * ams2.Value.X + this.Matrix3x5[6] * ams2.Value.Y + this.Matrix3x5[7] * ams2.Value.Z + this.Matrix3x5[8] * ams2.Value.IR + this.Matrix3x5[9] * ams2.Value.Rad;
						result[2] = this.Matrix3x5[10] * ams2.Value.X + this.Matrix3x5[11] * ams2.Value.Y + this.Matrix3x5[12] * ams2.Value.Z + this.Matrix3x5[13] * ams2.Value.IR + this.Matrix3x5[14] * ams2.Value.Rad;

						if(dictAms1Skips.TryGetValue(ams2.Key, out var ams1))
						{
							// Both readings are divided by their own Y, so X=40, Y=50, Z=60
							// becomes 0.8, 1, 1.2; a zero Y gives infinite or NaN components.
							XnYnZn X1 = new XnYnZn(result[0] / result[1], 1.0, result[2] / result[1]);
							XnYnZn X2 = new XnYnZn(ams1.X / ams1.Y, 1.0, ams1.Z / ams1.Y);
							// The D65 white point with Y normalized to 1.
							XnYnZn refWhite = new XnYnZn(0.95047, 1, 1.08883);

							DeltaEs myDeltaE = new DeltaEs(X1, X2, refWhite, refWhiteXYZ.Y);

							double myDelE = DeltaEs.GetDE(myDeltaE, DeltaEFormulas.dE2000);

							int skipLevelWhite = skipLevelsList[0];
							int skipLevelRed = skipLevelsList[1];
							int skipLevelGreen = skipLevelsList[2];
							int skipLevelBlue = skipLevelsList[3];


							string controlLevel = "none";

							if (ams2.Key == skipLevelWhite)
							{
								controlLevel = "white";
							}
							else if (ams2.Key == skipLevelRed)
							{
								controlLevel = "red";
							}
							else if (ams2.Key == skipLevelGreen)
							{
								controlLevel = "green";
							}
							else if (ams2.Key == skipLevelBlue)
							{
								controlLevel = "blue";
							}

							//for testing
							if (controlLevel.CompareTo("none")!=0)
							{
								// skipLevel is the raw drive level, not the packed key, so the
								// message names a single number such as 128.
								string msg = "Delta E 2000 value for " + controlLevel + " at RGB " + skipLevel + " between internal and external sensors is " + myDelE;
								AppLogger.WriteDebugMessage(UI_IO_DebugDevice.NonDebugDevice, msg);
							}
						}
					}
				}
				else
				{
						// Matrix3x5 now refers to the shared static array rather than a copy, so
						// writing into it would change the matrix seen by every bypassed instance.
						this.Matrix3x5 = dummyMatrix;
						amsGain = 0;
						amsTime = 0;
						amsMatrixVersion = 0x1e;
				}
			}
			#endregion
		}
		#endregion

		#region normal wRGB constructor
		/// <summary>
		/// Copies readings, backlight levels and meter identity only. Matrix3x5 stays null and
		/// GetBytes reads it for AMS-capable versions, so this constructor pairs with versions that
		/// have no AMS block.
		/// </summary>
		public FactoryCalData(FactoryCalCommand commandData, string panelSerialNum, MeterHardwareResponse meterInfo, byte stationID, DataStructureVersions dataVersion)
		{
			this.amsBypassed = false;
			DC_Signature = DCSignatures.A;
			DC_DataStructVersion = dataVersion;
			ColorSpace = FactoryCalCS.xyY;
			Measurements = new List<Facotry_xyY_Measurement>();

			Measurements.AddRange(
				commandData.AllReadings.Select(point => new Facotry_xyY_Measurement()
				{
					x = point.x,
					y = point.y,
					Y = point.Y
				})
			);

			foreach (double c in commandData.BacklightLevels)
			{
				BacklightLevels.Add((byte)(c));
			}

			SetMeterParams(meterInfo.Meter.MeterTypeID, out var vendorID, out var deviceID);

			Vendor = vendorID;
			DeviceID = deviceID;

			if (uint.TryParse(meterInfo.Meter.NativeMeterSerial, out var serial)) { MeterSerial = serial; }

			PanelSerial = panelSerialNum;
			CalibrationDate = DateTime.Now;

			StationID = stationID;
		}
		#endregion

		#region normal RGBW CA310 constructor
		/// <summary>
		/// Same steps as the wRGB constructor for the HPDCA command type; no AMS matrix is set here
		/// either.
		/// </summary>
		public FactoryCalData(FactoryCalCommandHPDCA commandData, string panelSerialNum, MeterHardwareResponse meterInfo, byte stationID, DataStructureVersions dataVersion)
		{
			this.amsBypassed = false;
			DC_Signature = DCSignatures.A;
			DC_DataStructVersion = dataVersion;
			ColorSpace = FactoryCalCS.xyY;
			Measurements = new List<Facotry_xyY_Measurement>();

			Measurements.AddRange(
				commandData.AllReadings.Select(point => new Facotry_xyY_Measurement()
				{
					x = point.x,
					y = point.y,
					Y = point.Y
				})
			);

			foreach (double c in commandData.BacklightLevels)
			{
				BacklightLevels.Add((byte)(c));
			}

			SetMeterParams(meterInfo.Meter.MeterTypeID, out var vendorID, out var deviceID);

			Vendor = vendorID;
			DeviceID = deviceID;

			if (uint.TryParse(meterInfo.Meter.NativeMeterSerial, out var serial)) { MeterSerial = serial; }

			PanelSerial = panelSerialNum;
			CalibrationDate = DateTime.Now;

			StationID = stationID;
		}
		#endregion

		#region calibration file read constructor
		/// <summary>
		/// Parses a record in the layout GetBytes writes. The caller's array is modified, because
		/// its checksum bytes are zeroed before validation.
		/// </summary>
		public FactoryCalData(byte[] bytes)
		{
			if (bytes.Length < 6)
				throw new ArgumentOutOfRangeException("Byte array lenght is " + bytes.Length);
			// Size field at bytes 2-3, in BitConverter byte order.
			ushort size = BitConverter.ToUInt16(bytes, 2);
			if (bytes.Length < size)
				throw new ArgumentOutOfRangeException(
					"Byte array lenght is " + bytes.Length + ", expected " + size);
			//save the checksum and wipe out the place holders
			ushort checkSum = BitConverter.ToUInt16(bytes, 4);
			// GetBytes computed the checksum while these bytes were zero, so they must be zero
			// again for the sums to agree.
			bytes[4] = 0;
			bytes[5] = 0;
			//checksum validation
			if (CalculateCheckSum(bytes) != checkSum)
				throw new ArgumentOutOfRangeException("Checksum failed.");

			// Header layout: 0 signature, 1 version, 6-10 date, 11 station, 12-25 panel serial,
			// 26-27 vendor, 28-29 device, 30-33 meter serial, 34-57 zero filler, 58 color space,
			// 59 measurement count.
			DC_Signature = (DCSignatures)bytes[0];
			DC_DataStructVersion = (DataStructureVersions)bytes[1];
			CalibrationDate = DC_Extensions.SetDCFormatBytes(bytes, 6);
			StationID = bytes[11];
			PanelSerial = Encoding.Default.GetString(bytes, 12, 14);
			PanelSerial = PanelSerial.Trim(new char[] { '\0' });
			Vendor = (MeterVendors)BitConverter.ToUInt16(bytes, 26);
			DeviceID = (DeviceIDs)BitConverter.ToUInt16(bytes, 28);
			MeterSerial = BitConverter.ToUInt32(bytes, 30);

			//skip remaining 24 bytes b/c no data
			ColorSpace = (FactoryCalCS)bytes[58];
			// numCoords only locates the backlight block; the measurement labels below come from
			// the version tables.
			byte numCoords = bytes[59];

			// Number of backlight steps with full-drive readings; the stored backlight count must
			// be one more, the last level belonging to the black and low-level readings.
			int wPointsCount = VersionDataPoints.GetBackLightWRGBCount(DC_DataStructVersion);
			int nextMeasurement = numCoords * 6 + HeaderSize;
			// GetBytes stores the count shifted left by 2 with the low bit set, so shifting right
			// recovers it: 13 >> 2 is 3.
			byte numBackLight = (byte)(bytes[nextMeasurement] >> 2);
			if (numBackLight != wPointsCount + 1)
				throw new ArgumentException("Stored backlght does not match version backlight.");
			for (int i = 0; i < numBackLight; i++)
				BacklightLevels.Add(bytes[nextMeasurement + 1 + i]);

			Measurements = new List<Facotry_xyY_Measurement>();

			// Indices 4i to 4i+3 are white, red, green and blue at full drive for backlight level
			// i, so with 2 levels they are 0-3 and 4-7.
			for (int i = 0; i < wPointsCount; i++)
			{
				Facotry_xyY_Measurement m = GetMeasureFromBytes(bytes, i * 4);
				m.BacklightLevel = BacklightLevels[i];
				m.SetRGB(255, 255, 255);
				Measurements.Add(m);
				m = GetMeasureFromBytes(bytes, i * 4 + 1);
				m.BacklightLevel = BacklightLevels[i];
				m.SetRGB(255, 0, 0);
				Measurements.Add(m);
				m = GetMeasureFromBytes(bytes, i * 4 + 2);
				m.BacklightLevel = BacklightLevels[i];
				m.SetRGB(0, 255, 0);
				Measurements.Add(m);
				m = GetMeasureFromBytes(bytes, i * 4 + 3);
				m.BacklightLevel = BacklightLevels[i];
				m.SetRGB(0, 0, 255);
				Measurements.Add(m);
			}
			// levels[0] is never read; index wPointsCount*4 holds the black reading and the loop
			// below starts at 1.
			ushort[] levels = VersionDataPoints.GetLevelsArrayVerion(DC_DataStructVersion);

			Facotry_xyY_Measurement mBlack = GetMeasureFromBytes(bytes, wPointsCount * 4);
			mBlack.BacklightLevel = BacklightLevels[wPointsCount];
			mBlack.SetRGB(0, 0, 0);
			Measurements.Add(mBlack);

			
			int amsStartIndex = 0;
			int savedOffset = 0;

			for (int i = 1; i < levels.Length; i++)
			{
				// Four readings per level follow black: with wPointsCount 2, level 1 uses indices
				// 9-12 and level 2 uses 13-16.
				int currIndex = wPointsCount * 4 + ((i - 1) * 4) + 1;

				mBlack = GetMeasureFromBytes(bytes, currIndex);
				mBlack.BacklightLevel = BacklightLevels[wPointsCount];
				mBlack.SetRGB(levels[i], levels[i], levels[i]);
				Measurements.Add(mBlack);

				mBlack = GetMeasureFromBytes(bytes, currIndex + 1);
				mBlack.BacklightLevel = BacklightLevels[wPointsCount];
				mBlack.SetRGB(levels[i], 0, 0);
				Measurements.Add(mBlack);

				mBlack = GetMeasureFromBytes(bytes, currIndex + 2);
				mBlack.BacklightLevel = BacklightLevels[wPointsCount];
				mBlack.SetRGB(0, levels[i], 0);
				Measurements.Add(mBlack);

				mBlack = GetMeasureFromBytes(bytes, currIndex + 3);
				mBlack.BacklightLevel = BacklightLevels[wPointsCount];
				mBlack.SetRGB(0, 0, levels[i]);
				Measurements.Add(mBlack);

				// Byte offset where the last measurement read so far starts; only the final pass's
				// value is kept.
				int l = ((currIndex + 3) * 6) + HeaderSize;
				savedOffset = l; 
				
			}

			// Moves from the start of the last measurement to its end, where the backlight count
			// byte sits.
			savedOffset += 6;

			// This steps past the count byte and the backlight levels to reach the AMS block. If
			// levels has only one entry the loop never runs, and this offset starts from 0.
			savedOffset += 1 + numBackLight;

			amsStartIndex = savedOffset;

            // AMS block order matches GetBytes: 2-byte matrix version, 120 bytes holding 15
            // doubles, 1-byte gain, 2-byte time.
            if (VersionDataPoints.SupportsAms(DC_DataStructVersion))
            {
                const int amsAGAINOffset = 1;
                const int amsMatrixVersionOffset = 2;
                const int amsMatrixSize = 120;

                amsMatrixVersion = (short)BitConverter.ToUInt16(bytes, amsStartIndex);

                Matrix3x5 = new double[15];

                // BlockCopy moves raw bytes, so the doubles come back in the machine's native byte
                // order, the same way GetBytes wrote them.
                Buffer.BlockCopy(bytes, amsStartIndex + amsMatrixVersionOffset, Matrix3x5, 0, amsMatrixSize);              

                amsGain = bytes[amsStartIndex + amsMatrixSize + amsMatrixVersionOffset];               

                amsTime = (short)BitConverter.ToUInt16(bytes, amsStartIndex + amsMatrixVersionOffset + amsMatrixSize + amsAGAINOffset);

            }
		}
		#endregion

		/// <summary>
		/// Returns the live array, not a copy; it is null when no AMS data was set.
		/// </summary>
		public double[] GetMatrix3x5()
		{
			return Matrix3x5;
		}
		#region calculate output bytes

		/// <summary>
		/// Sums 16-bit words in BitConverter order, adding a trailing odd byte alone and wrapping
		/// at 65536, then returns the two's complement of the sum. A sum of 3 gives 0xFFFD, and a
		/// sum of 0 gives 0.
		/// </summary>
		private static ushort CalculateCheckSum(byte[] bytes)
		{
			ushort checkSum = 0;
			for (int i = 0; i < bytes.Length; i += 2)
			{
				ushort element;
				if (i + 1 < bytes.Length)
					element = BitConverter.ToUInt16(bytes, i);
				else
					element = bytes[i];
				checkSum += element;
			}
			//one's complement addends the negative sign
			return (ushort)((~checkSum & 0xffff) + 0x01);
		}

		public DCSignatures DC_Signature { get; set; }

		public DataStructureVersions DC_DataStructVersion { get; set; }

		public FactoryCalCS ColorSpace { get; set; }

		/// <summary>
		/// Bytes before the first 6-byte measurement; the header GetBytes writes must be exactly
		/// this long for every offset to match.
		/// </summary>
		private static readonly int HeaderSize = 60;

		/// <summary>
		/// Fixed 14-byte field, zero-filled past the encoded text.
		/// </summary>
		private byte[] _PanelSerial = new byte[14];
		public string PanelSerial
		{
			get
			{
				// Trims the NUL padding left by the zero fill.
				return Encoding.Default.GetString(_PanelSerial).Trim(new char[] { '\0' });
			}
			set
			{
				// Null or whitespace leaves all 14 bytes zero; longer text is cut to 14 characters
				// before encoding.
				byte[] buff = new byte[14];
				if (!string.IsNullOrWhiteSpace(value))
				{
					if (value.Length > 14)
						value = value.Substring(0, 14);
					var fromVal = Encoding.Default.GetBytes(value);
					Array.Copy(fromVal, buff, fromVal.Length);
				}
				_PanelSerial = buff;
			}
		}

		// Max 256 WRGB measurement if > 256, only the first 256 should be saved to .cal file.
		// Need update this as well as the Calibration DataSet to support more.
		public List<Facotry_xyY_Measurement> Measurements { get; private set; }

		public List<Facotry_xyY_Measurement> MeasurementsAMS_1 { get; private set; }

		public List<Factory_xyY_IR_Rad_Measurement> MeasurementsAMS_2 { get; private set; }

		/// <summary>
		/// The list instance never changes; constructors append to it.
		/// </summary>
		private readonly List<byte> _BacklightLevels = new List<byte>();
		public List<byte> BacklightLevels { get { return _BacklightLevels; } }
		public MeterVendors Vendor { get; set; }
		public DeviceIDs DeviceID { get; set; }
		public UInt32 MeterSerial { get; set; }
		public DateTime CalibrationDate { get; set; }
		public byte StationID { get; set; }

		// For saving of AMS sensor Gain to .cal file
		public byte amsGain { get; set; }
		// For saving of AMS sensor Time to .cal file
		public short amsTime { get; set; }
		// For saving of AMS matrix version
		public short amsMatrixVersion { get; set; }

		/// <summary>
		/// Serializes in the layout the byte-array constructor parses, with size and checksum
		/// filled last by AddChecksum once every other byte is in place.
		/// </summary>
		public byte[] GetBytes()
		{
			var outputBytes = new List<byte>();

			outputBytes.Add((byte)DC_Signature);
			outputBytes.Add((byte)DC_DataStructVersion);
			// missing a checksum, fill place holders
			outputBytes.Add((byte)0);//size
			outputBytes.Add((byte)0);
			outputBytes.Add((byte)0);//checksum
			outputBytes.Add((byte)0);
			// Five bytes: year minus 2000, month, day, hour, minute.
			outputBytes.AddRange(CalibrationDate.GetDCFormatBytes());
			outputBytes.Add(StationID);
			outputBytes.AddRange(_PanelSerial);//max 14 bytes, cut off by @'\0' expecting 12 chars and a term char.
			outputBytes.AddRange(BitConverter.GetBytes((UInt16)Vendor));
			outputBytes.AddRange(BitConverter.GetBytes((UInt16)DeviceID));
			outputBytes.AddRange(BitConverter.GetBytes(MeterSerial));
			outputBytes.AddRange(new byte[24]);
			outputBytes.Add((byte)ColorSpace);
			// One byte holds the count, so 256 measurements would store 0.
			outputBytes.Add((byte)Measurements.Count);

			foreach (Facotry_xyY_Measurement m in this.Measurements)
				outputBytes.AddRange(m.GetBytes());

			// At most 15 levels are written; 15 levels give (15 << 2) + 1 = 61.
			int backlightNum = BacklightLevels.Count;
			if (backlightNum > 15)
				backlightNum = 15;//max 4 bits

			byte numBackLight = (byte)(backlightNum << 2);
			numBackLight++;//first byte is padded

			outputBytes.Add(numBackLight);

			outputBytes.AddRange(BacklightLevels.Take(backlightNum));

			// Versions without AMS end after the backlight levels.
			if (!VersionDataPoints.SupportsAms(DC_DataStructVersion))
			{
				AddChecksum(outputBytes);
				return outputBytes.ToArray();
			}
			
			outputBytes.AddRange(BitConverter.GetBytes(amsMatrixVersion));

			// 15 doubles of 8 bytes each, so Matrix3x5 must be non-null with at least 15 elements.
			byte[] newMatrix = new byte[120];

			Buffer.BlockCopy(Matrix3x5, 0, newMatrix, 0, newMatrix.Length);

			outputBytes.AddRange(newMatrix);

			outputBytes.Add(amsGain);

			outputBytes.AddRange(BitConverter.GetBytes(amsTime));

			AddChecksum(outputBytes);
			return outputBytes.ToArray();
		}

		/// <summary>
		/// Pads to an even length, writes that length into bytes 2-3, then checksums the whole
		/// buffer while bytes 4-5 are still zero; the reader repeats this zeroing, so the order
		/// matters.
		/// </summary>
		private static void AddChecksum(List<byte> outputBytes)
		{
			if (outputBytes.Count % 2 == 1)
				outputBytes.Add(0);//because of the 2-byte check sum must be even number
			var size = BitConverter.GetBytes((UInt16)outputBytes.Count);
			outputBytes[2] = size[0];
			outputBytes[3] = size[1];
			var checkSum = BitConverter.GetBytes(CalculateCheckSum(outputBytes.ToArray()));
			outputBytes[4] = checkSum[0];
			outputBytes[5] = checkSum[1];
		}

		#endregion

		#region calibration file expect constructor

		/// <summary>
		/// Measurement n starts at byte 60 + 6n, so n = 2 starts at byte 72.
		/// </summary>
		private static Facotry_xyY_Measurement GetMeasureFromBytes(byte[] bytes, int measurementIndex)
		{
			byte[] mBytes = new byte[6];
			Array.Copy(bytes, measurementIndex * 6 + HeaderSize, mBytes, 0, 6);
			return new Facotry_xyY_Measurement(mBytes);
		}

		/// <summary>
		/// Maps the numeric meter type ID to vendor and device enums; unlisted IDs and 60 leave
		/// both Unknown.
		/// </summary>
		private static void SetMeterParams(int calmanMeterID, out MeterVendors vendorID, out DeviceIDs deviceID)
		{
			vendorID = MeterVendors.Unknown;
			deviceID = DeviceIDs.Unknown;

			switch (calmanMeterID)
			{
				case 11:
					vendorID = MeterVendors.PelmeZa;
					deviceID = DeviceIDs.Simulated;
					break;
				case 58:
					vendorID = MeterVendors.XRite;
					deviceID = DeviceIDs.D3_OEM;
					break;
				case 61:
					vendorID = MeterVendors.XRite;
					deviceID = DeviceIDs.D3_Retail;
					break;
				case 59:
					vendorID = MeterVendors.PelmeZa;
					deviceID = DeviceIDs.C6;
					break;
				case 76:
					vendorID = MeterVendors.HP;
					deviceID = DeviceIDs.D3_HP;
					break;
				case 33:
					vendorID = MeterVendors.Klien;
					deviceID = DeviceIDs.K10;
					break;
				case 84:
					vendorID = MeterVendors.HP;
					deviceID = DeviceIDs.AMS;
					break;
				case 60:
					break;
			}
		}
		#endregion
	}

	/// <summary>
	/// Packs a date into five one-byte fields and back.
	/// </summary>
	public static class DC_Extensions
	{
		public static byte[] GetDCFormatBytes(this DateTime date)
		{
			// The year is stored as an offset from 2000 in one byte.
			byte year = (byte)(date.Year - 2000);//should be 2-byte
			byte month = (byte)date.Month;//should be 4-bit
			byte day = (byte)date.Day;//should be 5-bit
			byte hour = (byte)date.Hour;//should be 5-bit.
			byte min = (byte)date.Minute;//should be 6-bit.
			return new byte[] { year, month, day, hour, min };
		}

		/// <summary>
		/// Reads five bytes from offset and always sets seconds to zero; out-of-range fields make
		/// the DateTime constructor throw ArgumentOutOfRangeException.
		/// </summary>
		public static DateTime SetDCFormatBytes(byte[] bytes, int offset = 0)
		{
			var dateBytes = bytes.Skip(offset).Take(5).ToArray();
			int year = dateBytes[0] + 2000;
			byte month = dateBytes[1];
			byte day = dateBytes[2];
			byte hour = dateBytes[3];
			byte min = dateBytes[4];
			return new DateTime(year, month, day, hour, min, 00);
		}
	}
}
