/*
 * Holds one matrix row's three coefficients, Sr, Sg and Sb, with value equality: rows are equal
 * only when all three doubles compare equal with ==. Equals and != defer to that operator, and
 * GetHashCode XOR-combines the three coefficient hashes.
 */
namespace Cal.CalIO;

public struct XYZ_to_RGB_MatrixRow
{
    public double Sr;
    public double Sg;
    public double Sb;

    public static bool operator ==(XYZ_to_RGB_MatrixRow lhObj, XYZ_to_RGB_MatrixRow rhObj)
    {
        if (lhObj == null || rhObj == null)
        {
            return lhObj == rhObj;
        }

        if (lhObj.Sr == rhObj.Sr && lhObj.Sg == rhObj.Sg && lhObj.Sb == rhObj.Sb)
        {
            return true;
        }

        return false;
    }

    public static bool operator !=(XYZ_to_RGB_MatrixRow lhObj, XYZ_to_RGB_MatrixRow rhObj)
    {
        return !(lhObj == rhObj);
    }

    public override bool Equals(object obj)
    {
        if (obj is XYZ_to_RGB_MatrixRow row)
        {
            return this == row;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return this.Sr.GetHashCode() ^ this.Sg.GetHashCode() ^ this.Sb.GetHashCode();
    }
}
