namespace ClientPlatform
{
    /// <summary>
    /// Holds the GUI range, default and step for one monitor control setting, and whether that
    /// setting is enabled.
    /// </summary>
    public class ProfileDDC_Defaults
    {
        /// <summary>
        /// The maximum value of a DDC element in the GUI 
        /// </summary>
        public int Cap { get; set; }

        /// <summary>
        /// The minimum value arbitrary on the GUI
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// The maximum value arbitrary on the GUI
        /// </summary>
        public double Max { get; set; }

        /// <summary>
        /// The default value arbitrary on the GUI
        /// </summary>
        public double Default { get; set; }

        /// <summary>
        /// The preferred Increment/Decrement step size for the GUI
        /// </summary>
        public double Increment { get; set; }

        /// <summary>
        /// Is this feature enabled for the device these settings apply to.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Values are stored as given; nothing checks that Min ≤ Default ≤ Max or that Increment is
        /// positive.
        /// </summary>
        public ProfileDDC_Defaults(int cap, double min, double max, double defaultVal, double increment, bool enabled)
        {

            this.Cap = cap;
            this.Min = min;
            this.Max = max;
            this.Default = defaultVal;
            this.Increment = increment;
            this.IsEnabled = enabled;
        }
    }
}
