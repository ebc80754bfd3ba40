/*
 * Represents a calibration target built from a gamut, a gamma, a white point, an intended use and
 * a brightness bounded by a maximum and a minimum. Name shows the given name when one is set and
 * otherwise falls back to the original name. Clone deep-copies the gamut, gamma and white point
 * through their own Clone methods. It then routes brightness through SetBrightness so the copy
 * gets the same bounds.
 */
namespace WorkstationUI_WPF.peltavan.Models
{
    public class ColorSpacePreset : IColorSpacePreset
    {
        public int Id { get; set; }

        public string Name => !string.IsNullOrEmpty( GivenName ) ? GivenName : OriginalName;

        public double Brightness { get; set; }

        public double BrightnessMaximum { get; private set; }

        public double BrightnessMinimum { get; private set; }

        public IGamut Gamut { get; set; }

        public IGamma Gamma { get; set; }

        public string OriginalName { private get; set; }

        public string GivenName { private get; set; }

        public IWhitePoint  WhitePoint { get; set; }

        public IIntention  UseIntention { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public IColorSpacePreset Clone()
        {
            var preset = new ColorSpacePreset
            {
                Id = Id,
                Gamut = this.Gamut?.Clone(),
                Gamma = this.Gamma?.Clone(),
                WhitePoint = this.WhitePoint?.Clone(),
                UseIntention = this.UseIntention,
                OriginalName = this.OriginalName,
                GivenName = this.GivenName
            };
            preset.SetBrightness( BrightnessMaximum, BrightnessMinimum, Brightness );
            return preset;
        }

        /// <summary>
        /// Stores the bounds and clamps current into them, checking the maximum first. With maximum
        /// 400 and minimum 50, a current of 500 gives 400 and a current of 20 gives 50. Assigning
        /// Brightness directly does no clamping; only this method does.
        /// </summary>
        public void SetBrightness( double maximum, double minimum, double current )
        {
            BrightnessMaximum = maximum;
            BrightnessMinimum = minimum;
            if( current > BrightnessMaximum )
                Brightness = BrightnessMaximum;
            else if( current < BrightnessMinimum )
                Brightness = BrightnessMinimum;
            else
                Brightness = current;
        }

        public void SetBrightness(double current)
        {
            SetBrightness(BrightnessMaximum,BrightnessMinimum,current);
        }
    }
}
