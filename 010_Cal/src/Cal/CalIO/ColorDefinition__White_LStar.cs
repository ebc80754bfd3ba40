/*
 * Builds a Lab color definition from L* alone, passing zero for the other two components, and
 * always reports itself as gray.
 */
namespace Cal.CalIO
{
    public class ColorDefinition__White_LStar : ColorDefinition_Lab
    {
        public ColorDefinition__White_LStar(string name, double LStar)
            : base(name, LStar, 0.0d, 0.0d)
        {
        }

        public override bool IsGray { get { return true; } }
    }
}
