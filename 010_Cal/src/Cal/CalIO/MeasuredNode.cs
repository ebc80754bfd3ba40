/*
 * A plain record of drive levels R, G and B with their measured X, Y and Z, all publicly settable.
 */
using System.Xml.Serialization;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class MeasuredNode
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
