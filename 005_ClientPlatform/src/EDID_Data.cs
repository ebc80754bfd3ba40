/*
 * Parses a raw EDID byte block from a display into readable identity fields and colour
 * chromaticity coordinates. The constructor stores the bytes and then runs two independent
 * parsers: one fills the eight chromaticity coordinates, the other fills manufacture date,
 * manufacturer letters, product code, serial number and model name. Properties the parsers do not
 * reach keep their default values.
 */
using System;
using System.Linq;
using System.Text;
namespace ClientPlatform
{
    //EDID starting point from StackOverFlow https://stackoverflow.com/questions/726589/get-monitor-info-the-best-way-possible-c-sharp
    public class EDID_Data : IEDID_Info
    {

        public byte[] RawEDID { get; private set; }
        public string SerialNumber { get; set; }
        public uint SerialNumberInt { get; set; }
        public string Model { get; set; }
        public string MonitorID { get; set; }
        public string Manufacturer { get; set; }
        public ushort ProductCode { get; set; }
        public int Year { get; set; }
        public int Week { get; set; }
        public double RedX { get; private set; }
        public double RedY { get; private set; }
        public double GreenX { get; private set; }
        public double GreenY { get; private set; }
        public double BlueX { get; private set; }
        public double BlueY { get; private set; }
        public double WhiteX { get; private set; }
        public double WhiteY { get; private set; }
        /// <summary>
        /// True only after SetChromaticity has read the coordinates. It stays false when the array
        /// is null or has 35 bytes or fewer.
        /// </summary>
        public bool HasChromaticity { get; private set; }

        public EDID_Data(byte[] rawEDID)
        {
            RawEDID = rawEDID;
            SetChromaticity();
            SetDetails();
        }

        private void SetDetails()
        {

            if (RawEDID.Length > 20)
            {

                Week = RawEDID[16];
                // The year is stored as an offset from 1990, so the stored byte is added to 1990.
                Year = 1990 + RawEDID[17];
                // Bytes 8 and 9 are read big-endian, byte 8 as the high byte, unlike ProductCode
                // and the serial number.
                ushort manufactureID = RawEDID[8];
                manufactureID <<= 8;
                manufactureID += RawEDID[9];
                ProductCode = BitConverter.ToUInt16(RawEDID, 10);
                // EDID stores the serial least significant byte first, like ProductCode.
                SerialNumberInt = ((uint)RawEDID[15] << 24) + ((uint)RawEDID[14] << 16) + ((uint)RawEDID[13] << 8) + (RawEDID[12]);
                SerialNumber = SerialNumberInt.ToString();
                Manufacturer = DecodeManucaturer(manufactureID);

                // These are the four 18-byte display descriptors of the base EDID block. Byte 3 of
                // each descriptor is its tag, and its text occupies bytes 5 to 17.
                int[] descriptorOffsets = new int[] { 54, 72, 90, 108 };
                foreach (int startPoint in descriptorOffsets)
                {
                    byte[] descriptorBlock = new byte[18];
                    Array.Copy(RawEDID, startPoint, descriptorBlock, 0, 18);

                    switch (descriptorBlock[3])
                    {
                        // A serial text descriptor replaces the numeric serial string set above.
                        // If several blocks match, the last one wins.
                        case 0xff:
                            SerialNumber = Encoding.GetEncoding(437).GetString(descriptorBlock, 5, 13);
                            SerialNumber = SerialNumber.Trim();
                            break;

                        case 0xfe:

                            string textValue = Encoding.GetEncoding(437).GetString(descriptorBlock, 5, 13);

                            break;

                        // Model is set only when a monitor-name descriptor is present; otherwise
                        // it stays null.
                        case 0xfc:
                            Model = Encoding.GetEncoding(437).GetString(descriptorBlock, 5, 13);
                            Model = Model.Trim();

                            break;
                    }

                }

            }

        }


        //http://edid.tv/edid/777/chromaticity-coordinates
        private void SetChromaticity()
        {
            // Each coordinate is a 10-bit value. Bytes 27 to 34 hold the high 8 bits, and bytes 25
            // and 26 pack the low 2 bits of four coordinates each.
            if (RawEDID != null && RawEDID.Length > 35)
            {
                // For example, byte 27 = 160 with bits 7-6 of byte 25 = 2 gives 160*4+2 = 642, so
                // RedX = 642/1024 ≈ 0.627.
                int RxLSb = (RawEDID[27] << 2) | ((RawEDID[25] & 0xC0) >> 6);
                int RyLSb = (RawEDID[28] << 2) | ((RawEDID[25] & 0x30) >> 4);
                int GxLSb = (RawEDID[29] << 2) | ((RawEDID[25] & 0x0C) >> 2);
                int GyLSb = (RawEDID[30] << 2) | ((RawEDID[25] & 0x03) >> 0);
                int BxLSb = (RawEDID[31] << 2) | ((RawEDID[26] & 0xC0) >> 6);
                int ByLSb = (RawEDID[32] << 2) | ((RawEDID[26] & 0x30) >> 4);
                int WxLSb = (RawEDID[33] << 2) | ((RawEDID[26] & 0x0C) >> 2);
                int WyLSb = (RawEDID[34] << 2) | ((RawEDID[26] & 0x03) >> 0);

                // Dividing by 1024 maps the 10-bit value into the range 0 to just under 1.
                RedX = (((double)RxLSb) / 1024.0);
                RedY = (((double)RyLSb) / 1024.0);
                GreenX = (((double)GxLSb) / 1024.0);
                GreenY = (((double)GyLSb) / 1024.0);
                BlueX = (((double)BxLSb) / 1024.0);
                BlueY = (((double)ByLSb) / 1024.0);
                WhiteX = (((double)WxLSb) / 1024.0);
                WhiteY = (((double)WyLSb) / 1024.0);
                HasChromaticity = true;
            }
        }

        /// <summary>
        /// Splits the 16-bit code into three 5-bit fields, where 1 maps to 'A', by adding 0x40.
        /// </summary>
        private static string DecodeManucaturer(ushort manufacturerCode)
        {

            char Char1, Char2, Char3;
            int Int1, Int2, Int3;
            int offsetToAsci = 0x40; //64

            // For example, 0x0421 yields 1, 1 and 1, so the result is "AAA"; the highest field
            // becomes the first letter.
            Int1 = (manufacturerCode & 0x001F);
            Int2 = (manufacturerCode & 0x03E0) / 32;
            Int3 = (manufacturerCode & 0x7C00) / 1024;

            Char1 = (char)(offsetToAsci + Int3);
            Char2 = (char)(offsetToAsci + Int2);
            Char3 = (char)(offsetToAsci + Int1);

            char[] EISA_manufacturer_code = new char[] { Char1, Char2, Char3 };
            return new string(EISA_manufacturer_code);

        }

    }
}
