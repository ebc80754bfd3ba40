/*
 * Converts RGB to and from YCbCr using luma weights K_R, K_G and K_B, with three preset weight
 * sets. The constructor builds every coefficient table once. YCC_444 has rows R, G, B and columns
 * Y, Cb, Cr; alongside it are a range-scaled copy, its inverse, and a 6x4 table for 4:2:2 pixel
 * pairs. Encode444 and Encode422 read those tables and return integer codes with a caller-given
 * chroma offset. EncodeYCbCr and DecodeYCbCr skip the tables and use the K values directly on
 * doubles, with chroma centred on zero.
 */
using System;

namespace Cal.CalIO
{
    public class YCbCr_Matrix
    {
        public static readonly YCbCr_Matrix Rec601 = new YCbCr_Matrix(0.299, 0.587, 0.114);
        public static readonly YCbCr_Matrix Rec709 = new YCbCr_Matrix(0.2126, 0.7152, 0.0722);
        public static readonly YCbCr_Matrix Rec2020 = new YCbCr_Matrix(0.2627, 0.678, 0.0593);
        /// <summary>
        /// Each preset's three weights sum to 1, which makes the chroma columns below sum to zero,
        /// so gray input yields zero chroma.
        /// </summary>
        private double K_R;
        private double K_G;
        private double K_B;
        public double[,] YCC_444 = new double[3, 3];
        public double[,] YCC_444_Compressed = new double[3, 3];
        public double[,] YCC_444_Inverse = new double[3, 3];
        public double[,] YCC_422 = new double[6, 4];
        /// <summary>
        /// The factor 224/219, about 1.0228, enlarges only the chroma weights of the tables;
        /// EncodeYCbCr and DecodeYCbCr never apply it.
        /// </summary>
        double CbCrRangeScalar = 224.0 / 219.0;

        public YCbCr_Matrix(double redYn, double greenYn, double blueYn)
        {
            K_R = redYn;
            K_G = greenYn;
            K_B = blueYn;

            YCC_444[0, 0] = redYn;
            YCC_444[1, 0] = greenYn;
            YCC_444[2, 0] = blueYn;

            // This entry reduces to 0.5 times the scalar. For Rec709, 1 - K_B is 0.9278, so the
            // red entry is -0.2126/1.8556 * 1.0228, about -0.1172, and the blue entry is about
            // 0.5114.
            YCC_444[0, 1] = (-K_R / (2.0 * (1.0 - K_B))) * CbCrRangeScalar;
            YCC_444[1, 1] = (-K_G / (2.0 * (1.0 - K_B))) * CbCrRangeScalar;
            YCC_444[2, 1] = ((1.0 - K_B) / (2.0 * (1.0 - K_B)) * CbCrRangeScalar);

            // The red entry here likewise reduces to 0.5 times the scalar. A K_R or K_B of exactly
            // 1 would divide by zero and give non-finite doubles.
            YCC_444[0, 2] = ((1.0 - K_R) / (2.0 * (1.0 - K_R))) * CbCrRangeScalar;
            YCC_444[1, 2] = (-K_G / (2.0 * (1.0 - K_R))) * CbCrRangeScalar;
            YCC_444[2, 2] = (-K_B / (2.0 * (1.0 - K_R))) * CbCrRangeScalar;

            // Luma weights are multiplied by 219/255 and chroma weights by 224/255, on top of the
            // 224/219 already applied; nothing in this class reads the result.
            YCC_444_Compressed[0, 0] = YCC_444[0, 0] * ((235.0D - 16.0D) / 255.0D);
            YCC_444_Compressed[1, 0] = YCC_444[1, 0] * ((235.0D - 16.0D) / 255.0D);
            YCC_444_Compressed[2, 0] = YCC_444[2, 0] * ((235.0D - 16.0D) / 255.0D);

            YCC_444_Compressed[0, 1] = YCC_444[0, 1] * (224.0D / 255.0D);
            YCC_444_Compressed[1, 1] = YCC_444[1, 1] * (224.0D / 255.0D);
            YCC_444_Compressed[2, 1] = YCC_444[2, 1] * (224.0D / 255.0D);

            YCC_444_Compressed[0, 2] = YCC_444[0, 2] * (224.0D / 255.0D);
            YCC_444_Compressed[1, 2] = YCC_444[1, 2] * (224.0D / 255.0D);
            YCC_444_Compressed[2, 2] = YCC_444[2, 2] * (224.0D / 255.0D);

            // The out argument replaces the array allocated at the field, so YCC_444 must be
            // invertible for this to succeed.
            Formulas.CreateInverseMatrix(YCC_444, out YCC_444_Inverse);

            // Define the YCbCr matrix for 4:2:2 format
            YCC_422[0, 0] = redYn;
            // Rows 0-2 weight pixel 1's R, G, B and rows 3-5 weight pixel 2's. Columns give Y1,
            // Cb, Y2, Cr, so the zeros keep each Y from seeing the other pixel.
            YCC_422[1, 0] = greenYn;
            YCC_422[2, 0] = blueYn;
            YCC_422[3, 0] = 0.0;
            YCC_422[4, 0] = 0.0;
            YCC_422[5, 0] = 0.0;

            // Each chroma column holds half of both pixels' 4:4:4 weights, so the shared Cb and Cr
            // are the mean of the two pixels' chroma.
            YCC_422[0, 1] = YCC_444[0, 1] / 2.0;
            YCC_422[1, 1] = YCC_444[1, 1] / 2.0;
            YCC_422[2, 1] = YCC_444[2, 1] / 2.0;
            YCC_422[3, 1] = YCC_444[0, 1] / 2.0;
            YCC_422[4, 1] = YCC_444[1, 1] / 2.0;
            YCC_422[5, 1] = YCC_444[2, 1] / 2.0;

            YCC_422[0, 2] = 0.0;
            YCC_422[1, 2] = 0.0;
            YCC_422[2, 2] = 0.0;
            YCC_422[3, 2] = redYn;
            YCC_422[4, 2] = greenYn;
            YCC_422[5, 2] = blueYn;

            YCC_422[0, 3] = YCC_444[0, 2] / 2.0;
            YCC_422[1, 3] = YCC_444[1, 2] / 2.0;
            YCC_422[2, 3] = YCC_444[2, 2] / 2.0;
            YCC_422[3, 3] = YCC_444[0, 2] / 2.0;
            YCC_422[4, 3] = YCC_444[1, 2] / 2.0;
            YCC_422[5, 3] = YCC_444[2, 2] / 2.0;
        }

        public void Encode444(
            ushort red,
            ushort green,
            ushort blue,
            ushort CbCrOffset,
            out ushort Y,
            out ushort Cb,
            out ushort Cr
        )
        {
            // Y gets no offset, while Cb and Cr include CbCrOffset before rounding. For Rec709
            // gray input of 1000, 1000, 1000, Y is 1000 and Cb = Cr = CbCrOffset. The offset has
            // to lift the most negative chroma sum to zero or above, or the cast to ushort cannot
            // hold the value.
            Y = (ushort)Math.Round(
                (YCC_444[0, 0] * red + YCC_444[1, 0] * green + YCC_444[2, 0] * blue)
            );

            Cb = (ushort)
                Math.Round(
                    (
                        YCC_444[0, 1] * red
                        + YCC_444[1, 1] * green
                        + YCC_444[2, 1] * blue
                        + CbCrOffset
                    )
                );

            Cr = (ushort)
                Math.Round(
                    (
                        YCC_444[0, 2] * red
                        + YCC_444[1, 2] * green
                        + YCC_444[2, 2] * blue
                        + CbCrOffset
                    )
                );
        }

        /// <summary>
        /// Unlike Encode444, the offset is added to the already rounded int. Example: pixel 1 gray
        /// at 100 and pixel 2 gray at 200 give Y1 = 100, Y2 = 200 and Cb = Cr = CbCrOffset.
        /// </summary>
        public void Encode422(
            ushort red1,
            ushort green1,
            ushort blue1,
            ushort red2,
            ushort green2,
            ushort blue2,
            ushort CbCrOffset,
            out ushort Y1,
            out ushort Y2,
            out ushort Cb,
            out ushort Cr
        )
        {
            // Calculate Y' for pixel 1
            Y1 = (ushort)
                (int)
                    Math.Round(
                        (
                            (red1 * YCC_422[0, 0])
                            + (green1 * YCC_422[1, 0])
                            + (blue1 * YCC_422[2, 0])
                            + (red2 * YCC_422[3, 0])
                            + (green2 * YCC_422[4, 0])
                            + (blue2 * YCC_422[5, 0])
                        )
                    );

            // Calculate Cb' for the pair of pixels
            Cb = (ushort)
                (
                    (int)
                        Math.Round(
                            (
                                (red1 * YCC_422[0, 1])
                                + (green1 * YCC_422[1, 1])
                                + (blue1 * YCC_422[2, 1])
                                + (red2 * YCC_422[3, 1])
                                + (green2 * YCC_422[4, 1])
                                + (blue2 * YCC_422[5, 1])
                            )
                        )
                    + CbCrOffset
                );

            // Calculate Y' for pixel 2
            Y2 = (ushort)
                (int)
                    Math.Round(
                        (
                            (red1 * YCC_422[0, 2])
                            + (green1 * YCC_422[1, 2])
                            + (blue1 * YCC_422[2, 2])
                            + (red2 * YCC_422[3, 2])
                            + (green2 * YCC_422[4, 2])
                            + (blue2 * YCC_422[5, 2])
                        )
                    );

            // Calculate Cr' for the pair of pixels
            Cr = (ushort)
                (
                    (int)
                        Math.Round(
                            (
                                (red1 * YCC_422[0, 3])
                                + (green1 * YCC_422[1, 3])
                                + (blue1 * YCC_422[2, 3])
                                + (red2 * YCC_422[3, 3])
                                + (green2 * YCC_422[4, 3])
                                + (blue2 * YCC_422[5, 3])
                            )
                        )
                    + CbCrOffset
                );
        }

        public void DecodeYCbCr(
            double Y,
            double Cb,
            double Cr,
            out double red,
            out double green,
            out double blue
        )
        {
            // This inverts EncodeYCbCr and does not undo CbCrRangeScalar or any offset. For
            // Rec709, Y = 0.2126, Cb ≈ -0.1146 and Cr = 0.5 give red = 0.2126 + 0.5*1.5748 = 1.0,
            // blue ≈ 0.2126 - 0.1146*1.8556 ≈ 0, and green ≈ 0.2126 + 0.0215 - 0.2341 ≈ 0.
            red = Y + ((Cr) * ((1 - K_R) / 0.5));
            green =
                Y
                - (
                    (Cb) * (  K_B * (1 - K_B) / (0.5 * K_G)))
                - (
                    (Cr) * (  K_R * (1 - K_R) / (0.5 * K_G)));
            blue = Y + ((Cb) * ((1 - K_B) / 0.5));
        }

        public void EncodeYCbCr(double R, double G, double B, out double Y, out double Cb, out double Cr)
        {
            // When the weights sum to 1 and R, G, B lie in 0 to 1, Y lies in 0 to 1 and Cb and Cr
            // stay within -0.5 to 0.5. For example, pure blue gives Cb = 0.5 and pure yellow gives
            // Cb = -0.5.
            Y = K_R * R + K_G * G + K_B * B;
            Cb = 0.5 * ((B - Y) / (1 - K_B ));
            Cr = 0.5 * ((R - Y) / (1 - K_R ));
        }
    }
}
