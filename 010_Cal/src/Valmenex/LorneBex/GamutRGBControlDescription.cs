using System.Xml.Serialization;

namespace Valmenex.LorneBex
{
    /// <summary>
    /// <para>Extremely important for RGB Gamuts which can have any 3 controls.</para>
    /// <para>This allows us to define low and high values per control ("working" values), and set the min/max (device) values.</para>
    /// </summary>
    public class GamutRGBControlDescription : AutomatiableControlDescription
    {
        /// <summary>
        /// The base constructor sets Min to 0 through the override, so DefaultLow also starts at 0
        /// until it is set on its own.
        /// </summary>
        public GamutRGBControlDescription() : base() {
            
        }

        public GamutRGBControlDescription(IAutomatiableControlDescription source)
            : base(source) {
            // Another GamutRGB description passes on its own working low; any other source falls
            // back to its Min.
            if (source is GamutRGBControlDescription) {
                DefaultLow = (source as GamutRGBControlDescription).DefaultLow;
            } else {
                DefaultLow = source.Min;
            }
            
        }

        [XmlAttribute]
        public double DefaultLow {
            get { return _DefaultLow; }
            // Marks the low as set explicitly, so later Min writes leave it alone.
            set { _DefaultLow = value; lowSet = true; }
        }
        private double _DefaultLow;
        private bool lowSet = false;

        [XmlAttribute]
        public override double Min {
            get {
                return _Min;
            }
            set {
                // Min seeds DefaultLow only until DefaultLow is assigned once; an explicit
                // DefaultLow attribute therefore decides the final low in either order.
                if (!lowSet) { _DefaultLow = value; }
                _Min = value;

            }
        }
        private double _Min;
    }
}
