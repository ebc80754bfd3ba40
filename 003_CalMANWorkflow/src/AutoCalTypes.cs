using System;

using System.Windows;

using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Auto Cal Type Enumeration
    /// </summary>
    public enum AutoCalTypes
    {
        /// <summary>
        /// Grayscale is 0 and the default. The later members count upward in order.
        /// </summary>
        Grayscale = 0,
        CutsAndGains,
        Gamut,
        GamutSaturation,
        Cube
    }

}
