/*
 * Compares three XYZ_to_RGB_MatrixRow values as a whole: two matrices are equal when their X, Y
 * and Z rows all compare equal, Equals and != follow the == operator, and GetHashCode XOR-combines
 * the row hashes.
 */
namespace Cal.CalIO;

public struct XYZ_to_RGB_Matrix
{
    public XYZ_to_RGB_MatrixRow X;
    public XYZ_to_RGB_MatrixRow Y;
    public XYZ_to_RGB_MatrixRow Z;

    public static bool operator ==(XYZ_to_RGB_Matrix lhObj, XYZ_to_RGB_Matrix rhObj)
    {
        if (lhObj == null || rhObj == null)
        {
            return lhObj == rhObj;
        }

        if (lhObj.X == rhObj.X && lhObj.Y == rhObj.Y && lhObj.Z == rhObj.Z)
        {
            return true;
        }

        return false;
    }

    public static bool operator !=(XYZ_to_RGB_Matrix lhObj, XYZ_to_RGB_Matrix rhObj)
    {
        return !(lhObj == rhObj);
    }

    public override bool Equals(object obj)
    {
        if (obj is XYZ_to_RGB_Matrix matrix)
        {
            return this == matrix;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return this.X.GetHashCode() ^ this.Y.GetHashCode() ^ this.Z.GetHashCode();
    }
}
