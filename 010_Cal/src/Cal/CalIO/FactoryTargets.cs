/*
 * Holds factory target values for two display kinds: the xy chromaticities of the red, green and
 * blue primaries with a shared tolerance, a maximum luminance and a contrast figure, with the AMS
 * variant adding IR and Rad. All values are fixed by the constructor and exposed read-only; the
 * only later change is ClearMaxYCheck, which zeroes MaxY.
 */
namespace Cal.CalIO
{
    public class FactoryTargetsC6
    { 
		public string Name {get; private set;}
        public double Red_x { get; private set; }
        public double Red_y { get; private set; }
        public double Green_x { get; private set; }
        public double Green_y { get; private set; }
        public double Blue_x { get; private set; }
        public double Blue_y { get; private set; }
        public double xy_Tolerences { get; private set; }
        public double MaxY { get; private set; }
        public double CR { get; private set; }
        /// <summary>
        /// Parameters come in the order red, green, blue coordinates, then tolerance, maxY and cr,
        /// with the name last, unlike the property order where Name comes first.
        /// </summary>
        public FactoryTargetsC6(double red_x, double red_y, double green_x, double green_y, double blue_x, double blue_y, double tolerence, double maxY, double cr, string name)
        {
            Name = name;
            Red_x = red_x;
            Red_y = red_y;
            Green_x = green_x;
            Green_y = green_y;
            Blue_x = blue_x;
            Blue_y = blue_y;
            xy_Tolerences = tolerence;
            MaxY = maxY;
            CR = cr;
        }

        /// <summary>
        /// Sets MaxY to 0 on this instance only; no member restores the constructed value
        /// afterwards.
        /// </summary>
        public void ClearMaxYCheck()
        {
           this.MaxY = 0;
        }
    }
    public class FactoryTargetsAMS
    {
        public string Name { get; private set; }
        public double Red_x { get; private set; }
        public double Red_y { get; private set; }
        public double Green_x { get; private set; }
        public double Green_y { get; private set; }
        public double Blue_x { get; private set; }
        public double Blue_y { get; private set; }
        public double xy_Tolerences { get; private set; }
        public double MaxY { get; private set; }
        public double CR { get; private set; }
        public double IR { get; private set; }
        public double Rad { get; private set; }

        /// <summary>
        /// Same order as the C6 constructor, with ir and rad inserted between cr and name.
        /// </summary>
        public FactoryTargetsAMS(double red_x, double red_y, double green_x, double green_y, double blue_x, double blue_y, double tolerence, double maxY, double cr, double ir, double rad, string name)
        {
            Name = name;
            Red_x = red_x;
            Red_y = red_y;
            Green_x = green_x;
            Green_y = green_y;
            Blue_x = blue_x;
            Blue_y = blue_y;
            xy_Tolerences = tolerence;
            MaxY = maxY;
            CR = cr;
            IR = ir;
            Rad = rad;
        }

        public void ClearMaxYCheck()
        {
            this.MaxY = 0;
        }
    }
}
