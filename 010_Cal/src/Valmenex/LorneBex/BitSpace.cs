/*
 * Gives the black level, white level and span of code values for 8-bit and 10-bit signals in PC or
 * video range. Black, White and Range choose the video or PC variant by IsVideo and pass Is8Bit
 * on.
 */
using System;

namespace Valmenex.LorneBex
{
    internal class BitSpace
    {
        /// <summary>
        /// PC black is code 0 at either bit depth, so Is8Bit is not consulted.
        /// </summary>
        public static int BlackPC(bool Is8Bit)
        {
            return 0;
        }

        public static int BlackVideo(bool Is8Bit)
        {
            if (Is8Bit)
                return 16;
            return 64;
        }

        public static int Black(bool Is8Bit, bool IsVideo)
        {
            if (IsVideo)
                return BlackVideo(Is8Bit);
            return BlackPC(Is8Bit);
        }

        public static int WhitePC(bool Is8Bit)
        {
            if (Is8Bit)
                return 255;
            return 1023;
        }

        public static int WhiteVideo(bool Is8Bit)
        {
            if (Is8Bit)
                return 235;
            return 940;
        }

        public static int White(bool Is8Bit, bool IsVideo)
        {
            if (IsVideo)
                return WhiteVideo(Is8Bit);
            return WhitePC(Is8Bit);
        }

        /// <summary>
        /// Equals WhitePC minus BlackPC, because PC black is 0: 255 or 1023.
        /// </summary>
        public static int RangePC(bool Is8Bit)
        {
            if (Is8Bit)
                return 255;
            return 1023;
        }

        /// <summary>
        /// Equals WhiteVideo minus BlackVideo: 235 - 16 = 219 for 8-bit, and 940 - 64 = 876
        /// otherwise.
        /// </summary>
        public static int RangeVideo(bool Is8Bit)
        {
            if (Is8Bit)
                return 219;
            return 876;
        }

        public static int Range(bool Is8Bit, bool IsVideo)
        {
            if (IsVideo)
                return RangeVideo(Is8Bit);
            return RangePC(Is8Bit);
        }
    }
}
