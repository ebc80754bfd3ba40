namespace WorkstationUI_WPF.peltavan.Models
{
    /// <summary>
    /// Members are numbered by position from zero, so inserting one shifts every later value.
    /// </summary>
    public enum GammaType
    { 
        Standard_2_2,
        Gamma_2_4,
        DigitalCinema_2_6,
        sRGB,
        Video_BT_1886,
        DICOM,
        Custom 
    }

    public interface IGamma
    {
        /// <summary>
        /// Gets or sets a type identifier for gamma kind
        /// which indicates how gamma is currently set.
        /// </summary>
        GammaType Kind { get; set; }

        /// <summary>
        /// Gets a text description for the gamma value currently set.
        /// </summary>
        string Name { get; }

        string Description { get; }

        bool IsCustom { get; }

        bool IsPowerFunction { get; }

        /// <summary>
        /// PowerValue has a setter and a SetPowerValue method, so the exponent can be set either
        /// way.
        /// </summary>
        double PowerValue { get; set; }

        IGamma Clone();
        void SetPowerValue(double value);
    }  // interface IGamma
}
