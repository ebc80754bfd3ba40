/*
 * Two kinds of read result built on ReadResult. YReadResult holds one Y value tagged ReadTypes.Y,
 * and RGBReadResult holds R, G and B values tagged ReadTypes.RGB. The values are public fields
 * that start at 0 and are filled in after construction.
 */
using System;

namespace Cal.CalIO
{
    class YReadResult : ReadResult
    {
        public double Y;

        public YReadResult(DateTime readTime) : base(ReadTypes.Y, readTime)
        {
        }
    }

    class RGBReadResult : ReadResult
    {
        public double R = 0.0;
        public double G = 0.0;
        public double B = 0.0;

        public RGBReadResult(DateTime readTime) : base(ReadTypes.RGB, readTime)
        {
        }
    }
}
