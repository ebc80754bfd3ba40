namespace WorkstationUI_WPF.peltavan.Models
{
    /// <summary>
    /// Provides a set of properties and methods for managing and manipulating Gamut and WhitePoint.
    /// </summary>
    /// <remarks>
    /// <para>Most of the properties are proxy objects for Gamut and WhitePoint with an additional logic for sorting,
    /// selecting/de-selecting,etc.</para>
    /// <para>[Brightness] property does not have a proxy object and is directly bound with Gamut and WhitePoint.
    /// [Name] is also treated a bit differently as it does not have a proxy object in <see cref="IGamut"/> or
    /// <see cref="IWhitePoint"/> interfaces.
    /// </para>
    /// </remarks>
    public interface IColorSpacePreset
    {
        IIntention UseIntention { get; set; }

        /// <summary>
        /// Gets the unique name of the current preset.
        /// </summary>
        /// <remarks>
        /// This property is a custom helper method which combines intention name along with name for logging purpose.
        /// </remarks>
        string Name { get; }

        /// <summary>
        /// OriginalName and GivenName are write-only; the interface exposes no getter for either.
        /// </summary>
        string OriginalName { set; }

        string GivenName { set; }

        int Id { get; set; }

        IGamut Gamut { get; set; }

        IGamma Gamma { get; set; }

        IWhitePoint WhitePoint { get; set; }

        double Brightness { get; set; }

        /// <summary>
        /// Through this interface the brightness range changes only via the three-argument
        /// SetBrightness.
        /// </summary>
        double BrightnessMaximum { get; }

        double BrightnessMinimum { get; }

        void SetBrightness(double maximum, double minimum, double current);

        /// <summary>
        /// Changes only the current brightness and leaves the range as it is.
        /// </summary>
        void SetBrightness(double current);

        IColorSpacePreset Clone();
    }
}
