namespace ClientPlatform.Windows
{
    /// <summary>
    /// Holds the product number, part number and manufacturer reported for a display.
    /// </summary>
    public class Win32_Hardware
    {
        /// <summary>
        /// Gets or sets the product number
        /// </summary>
        /// <value>Product number of the display</value>
        public string Product { get; set; }

        /// <summary>
        /// Gets or sets the part number
        /// </summary>
        /// <value>Part number of the display</value>
        public string PartNumber { get; set; }

        /// <summary>
        /// Gets or sets the manufacturer
        /// </summary>
        /// <value>Manufacturer of the display</value>
        public string Manufacturer { get; set; }
    }
}
