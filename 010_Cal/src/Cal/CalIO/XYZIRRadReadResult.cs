/*
 * Holds an AMS reading of X, Y, Z, IR and Rad taken at a given time, comparable field by field
 * with any IXYZIRRad.
 */
namespace Cal.CalIO {
    internal class XYZIRRadReadResult : XYZReadResult {
        public double IR { get; set; }
        public double Rad { get; set; }
        public XYZIRRadReadResult(System.DateTime readTime) : base(readTime) {
            // All five channels start at 1e-11, not zero.
            X = 1e-11;
            Y = 1e-11;
            Z = 1e-11;
            IR = 1e-11;
            Rad = 1e-11;
            ReadType = ReadTypes.AMS;
        }

        public bool Equals(IXYZIRRad other) {
            return other != null && X == other.X && Y == other.Y && Z == other.Z && IR == other.IR && Rad == other.Rad;
        }
    }
}
