/*
 * Read-only X, Y, Z, IR and Rad values, comparable with any other implementation.
 */
namespace Cal.CalIO {
    /// <summary>
    /// Interface for XYZ_IR_Rad
    /// </summary>
    public interface IXYZIRRad : System.IEquatable<IXYZIRRad> {
        double X { get; }
        double Y { get; }
        double Z { get; }
        double IR { get; }
        double Rad { get; }
    }
}
