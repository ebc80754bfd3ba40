/*
 * Holds fixed reference lists of color targets, each a ReadOnlyCollection of IColorDefinition
 * wrapped around an array that nothing else references, so callers can read the entries but cannot
 * add, remove or reorder them. The entries come in several forms behind one interface: RGB
 * percentages, CIE xyY chromaticity with a luminance factor, CIE Lab triples, and gray patches
 * given as an L* value. Some gray L* values are written as literals, while others are computed
 * from a luminance fraction through Formulas.Yn_To_L when the static fields are first initialized.
 * The fleshtone list repeats seventeen SG entries with identical values as separate objects.
 */
using System.Collections.ObjectModel;

namespace Cal.CalIO
{
    /// <summary>
    /// Each public field is one named set, and each set keeps its entries in the order written
    /// here. The summary counts match the entries. Classic has 4 grays and 18 colors, for 22. SG
    /// has 13 L* grays and 81 Lab patches, for 94. Video has 18 xyY colors and 10 grays, for 28.
    /// Fleshtone has 17 and P3 has 3. Of all the sets, only FullSatSource sets AllowSDR_Shift, and
    /// it sets it on all six of its entries. The P3 primaries use a luminance factor of 1.0 rather
    /// than their share of white. If you edit an entry, update its summary count and any matching
    /// copy in the fleshtone subset.
    /// </summary>
    internal static class ColorCheckerSource
    {
        #region Synthetic Targets

        /// <summary>100% White.</summary>
        public static ReadOnlyCollection<IColorDefinition> WhiteSource = new ReadOnlyCollection<IColorDefinition>(new IColorDefinition[]
        {
            new ColorDefinition_RGB(100, 100, 100, name: "White")
        });
        
        /// <summary>100% Black.</summary>
        public static ReadOnlyCollection<IColorDefinition> BlackSource = new ReadOnlyCollection<IColorDefinition>(new IColorDefinition[]
        {
            new ColorDefinition_RGB(0, 0, 0, name: "Black")
        });

        /// <summary>22 Original "Classic" Color Checker targets (Gray Scale + Colors).</summary>
        public static ReadOnlyCollection<IColorDefinition> ClassicCC_Source = new ReadOnlyCollection<IColorDefinition>(new IColorDefinition[]
        {
            new ColorDefinition__White_LStar(name: "Gray 35", Formulas.Yn_To_L(0.35)),
            new ColorDefinition__White_LStar(name: "Gray 50", Formulas.Yn_To_L(0.50)),
            new ColorDefinition__White_LStar(name: "Gray 65", Formulas.Yn_To_L(0.65)),
            new ColorDefinition__White_LStar(name: "Gray 80", Formulas.Yn_To_L(0.80)),

            new ColorDefinition_xyYn(0.405119,0.362530,0.096774, name: "Dark Skin"),
            new ColorDefinition_xyYn(0.379756,0.357031,0.353705, name: "Light Skin"),
            new ColorDefinition_xyYn(0.249396,0.266854,0.189130, name: "Blue Sky"),
            new ColorDefinition_xyYn(0.338784,0.433265,0.132836, name: "Foliage"),
            new ColorDefinition_xyYn(0.267688,0.253140,0.235775, name: "Blue Flower"),
            new ColorDefinition_xyYn(0.261653,0.359045,0.425252, name: "Bluish Green"),
            new ColorDefinition_xyYn(0.512087,0.410373,0.287229, name: "Orange"),
            new ColorDefinition_xyYn(0.213095,0.186377,0.115692, name: "Purplish Blue"),
            new ColorDefinition_xyYn(0.461291,0.312073,0.187204, name: "Moderate Red"),
            new ColorDefinition_xyYn(0.288075,0.217532,0.064716, name: "Purple"),
            new ColorDefinition_xyYn(0.378520,0.496473,0.436288, name: "Yellow Green"),
            new ColorDefinition_xyYn(0.473379,0.443246,0.433456, name: "Orange Yellow"),
            new ColorDefinition_xyYn(0.186955,0.133934,0.060722, name: "Blue"),
            new ColorDefinition_xyYn(0.306493,0.495107,0.234403, name: "Green"),
            new ColorDefinition_xyYn(0.547377,0.317462,0.114731, name: "Red"),
            new ColorDefinition_xyYn(0.447920,0.475618,0.597462, name: "Yellow"),
            new ColorDefinition_xyYn(0.371346,0.241770,0.187509, name: "Magenta"),
            new ColorDefinition_xyYn(0.196190,0.266985,0.193415, name: "Cyan")
        });



        /// <summary>6 100% Saturated Colors.</summary>
        public static ReadOnlyCollection<IColorDefinition> FullSatSource = new ReadOnlyCollection<IColorDefinition>(new IColorDefinition[]
        {
            new ColorDefinition_RGB(100,     0,     0, name: "100% Red")         { AllowSDR_Shift = true },
            new ColorDefinition_RGB(    0, 100,     0, name: "100% Green")       { AllowSDR_Shift = true },
            new ColorDefinition_RGB(    0,     0, 100, name: "100% Blue")        { AllowSDR_Shift = true },
            new ColorDefinition_RGB(    0, 100, 100, name: "100% Cyan")          { AllowSDR_Shift = true },
            new ColorDefinition_RGB(100,     0, 100, name: "100% Magenta")       { AllowSDR_Shift = true },
            new ColorDefinition_RGB(100, 100,     0, name: "100% Yellow")        { AllowSDR_Shift = true }
        });

        #endregion Synthetic Targets

        #region ColorChecker

        /// <summary>94 "Enhanced" Color Checker targets (Gray Scale + Colors).</summary>
        public static ReadOnlyCollection<IColorDefinition> ColorCheckerSG_Source = new ReadOnlyCollection<IColorDefinition>(new IColorDefinition[]
        {
            new ColorDefinition__White_LStar(        "5F", 79.43),
            new ColorDefinition__White_LStar(        "6F", 30.67),

            new ColorDefinition__White_LStar(        "5G", 65.05),
            new ColorDefinition__White_LStar(        "6G", 40.14),
            new ColorDefinition__White_LStar(        "5H", 49.71),
            new ColorDefinition__White_LStar(        "6H", 60.27),
            new ColorDefinition__White_LStar(        "5I", 35.26),
            new ColorDefinition__White_LStar(        "6I", 75.16),
            new ColorDefinition__White_LStar(        "5J", 15.94),
            new ColorDefinition__White_LStar(        "6J", 89.02),

            new ColorDefinition__White_LStar(        "6K", 70.76),
            new ColorDefinition__White_LStar(        "7K", 45.59),
            new ColorDefinition__White_LStar(        "8K", 20.30),

            new ColorDefinition_Lab(                 "2B", 32.60,   51.58,  -10.85),
            new ColorDefinition_Lab(                 "2C", 21.82,   17.33,  -18.35),
            new ColorDefinition_Lab(                 "2D", 84.19,   -1.95,   -8.23),
            new ColorDefinition_Lab(                 "2E", 31.91,   18.62,   21.99),
            new ColorDefinition_Lab(                 "2F", 63.42,   20.19,   19.22),
            new ColorDefinition_Lab(                 "2G", 46.37,   -5.09,  -24.46),
            new ColorDefinition_Lab(                 "2H", 38.18,  -16.99,   30.87),
            new ColorDefinition_Lab(                 "2I", 51.56,    9.16,  -26.88),
            new ColorDefinition_Lab(                 "2J", 68.93,  -34.58,   -0.34),
            new ColorDefinition_Lab(                 "2K", 85.17,   10.89,   17.26),
            new ColorDefinition_Lab(                 "2L", 21.85,   34.37,    7.83),
            new ColorDefinition_Lab(                 "2M", 41.84,   62.05,   10.01),

            new ColorDefinition_Lab(                 "3B", 60.75,   26.22,  -18.69),
            new ColorDefinition_Lab(                 "3C", 41.53,   18.48,  -37.26),
            new ColorDefinition_Lab(                 "3D", 84.75,   14.55,    0.23),
            new ColorDefinition_Lab(                 "3E", 60.74,   38.66,   70.97),
            new ColorDefinition_Lab(                 "3F", 34.94,   11.64,  -50.70),
            new ColorDefinition_Lab(                 "3G", 47.08,   52.97,   20.49),
            new ColorDefinition_Lab(                 "3H", 21.31,   29.14,  -27.51),
            new ColorDefinition_Lab(                 "3I", 70.83,  -24.26,   64.77),
            new ColorDefinition_Lab(                 "3J", 69.65,   20.09,   78.57),
            new ColorDefinition_Lab(                 "3K", 89.74,  -16.52,    6.19),
            new ColorDefinition_Lab(                 "3L", 42.66,   67.43,   48.42),
            new ColorDefinition_Lab(                 "3M", 19.78,   29.16,   -7.85),

            new ColorDefinition_Lab(                 "4B", 28.69,   48.28,  -39.00),
            new ColorDefinition_Lab(                 "4C", 19.99,   -0.16,  -36.29),
            new ColorDefinition_Lab(                 "4D", 84.87,  -19.07,   -0.82),
            new ColorDefinition_Lab(                 "4E", 19.35,   22.23,  -58.86),
            new ColorDefinition_Lab(                 "4F", 52.03,  -44.15,   39.04),
            new ColorDefinition_Lab(                 "4G", 36.04,   64.92,   38.51),
            new ColorDefinition_Lab(                 "4H", 80.57,    3.85,   89.61),
            new ColorDefinition_Lab(                 "4I", 48.06,   55.33,  -15.61),
            new ColorDefinition_Lab(                 "4J", 47.79,  -33.18,  -30.21),
            new ColorDefinition_Lab(                 "4K", 84.55,    5.07,   -6.12),
            new ColorDefinition_Lab(                 "4L", 60.33,   36.56,    3.56),
            new ColorDefinition_Lab(                 "4M", 39.56,   65.98,   33.71),

            new ColorDefinition_Lab(                 "5B", 49.38,  -15.43,  -48.48),
            new ColorDefinition_Lab(                 "5C", 60.16,  -18.45,  -31.42),
            new ColorDefinition_Lab(                 "5D", 85.15,   13.48,    6.82),
            new ColorDefinition_Lab(                 "5K", 84.02,  -13.87,   -8.72),
            new ColorDefinition_Lab(                 "5L", 61.22,   36.61,   17.32),
            new ColorDefinition_Lab(                 "5M", 52.39,   68.33,   47.84),

            new ColorDefinition_Lab(                 "6B", 60.63,  -30.77,  -26.23),
            new ColorDefinition_Lab(                 "6C", 19.94,  -17.92,  -20.96),
            new ColorDefinition_Lab(                 "6D", 84.17,  -10.45,   26.78),
            new ColorDefinition_Lab(                 "6L", 62.07,   52.80,   77.14),
            new ColorDefinition_Lab(                 "6M", 81.23,   24.12,   87.51),

            new ColorDefinition_Lab(                 "7B", 19.29,  -26.37,   -6.15),
            new ColorDefinition_Lab(                 "7C", 60.68,   -6.05,  -32.81),
            new ColorDefinition_Lab(                 "7D", 61.74,   31.06,   36.42),
            new ColorDefinition_Lab(                 "7E", 76.51,   20.81,   22.72),
            new ColorDefinition_Lab(                 "7F", 63.60,   14.44,   26.07),
            new ColorDefinition_Lab(                 "7G", 43.77,   16.46,   27.12),
            new ColorDefinition_Lab(                 "7H", 67.34,   14.45,   16.90),
            new ColorDefinition_Lab(                 "7I", 44.54,   26.27,   38.93),
            new ColorDefinition_Lab(                 "7J", 63.43,   25.44,   26.25),
            new ColorDefinition_Lab(                 "7L", 72.42,   -9.82,   89.66),
            new ColorDefinition_Lab(                 "7M", 81.80,    6.78,   95.75),

            new ColorDefinition_Lab(                 "8B", 60.15,  -41.77,  -12.60),
            new ColorDefinition_Lab(                 "8C", 50.81,  -49.80,   -9.63),
            new ColorDefinition_Lab(                 "8D", 64.37,   20.82,   18.92),
            new ColorDefinition_Lab(                 "8E", 72.79,   29.15,   24.18),
            new ColorDefinition_Lab(                 "8F", 64.37,   14.50,   17.05),
            new ColorDefinition_Lab(                 "8G", 64.39,   17.00,   16.59),
            new ColorDefinition_Lab(                 "8H", 64.69,   16.95,   18.57),
            new ColorDefinition_Lab(                 "8I", 35.91,   16.59,   26.46),
            new ColorDefinition_Lab(                 "8J", 65.75,   22.06,   27.82),
            new ColorDefinition_Lab(                 "8L", 62.03,    3.53,   57.01),
            new ColorDefinition_Lab(                 "8M", 71.72,  -16.23,   76.28),

            new ColorDefinition_Lab(                 "9B", 21.42,    1.67,    8.79),
            new ColorDefinition_Lab(                 "9C", 60.65,  -39.77,   20.76),
            new ColorDefinition_Lab(                 "9D", 50.40,  -53.22,   14.62),
            new ColorDefinition_Lab(                 "9E", 22.33,  -20.70,    5.75),
            new ColorDefinition_Lab(                 "9F", 60.01,  -44.33,    8.49),
            new ColorDefinition_Lab(                 "9G", 60.79,  -29.74,   41.50),
            new ColorDefinition_Lab(                 "9H", 51.12,  -49.31,   44.41),
            new ColorDefinition_Lab(                 "9I", 61.49,  -52.73,   47.30),
            new ColorDefinition_Lab(                 "9J", 61.47,   17.10,   50.72),
            new ColorDefinition_Lab(                 "9K", 61.79,  -13.41,   55.42),
            new ColorDefinition_Lab(                 "9L", 71.95,  -27.34,   73.69),
            new ColorDefinition_Lab(                 "9M", 20.31,   14.45,   16.74)
        });

        /// <summary>28 Video Color Checker targets (Video ITU-BT.709 Colors + Gray Scale).</summary>
        public static ReadOnlyCollection<IColorDefinition> ColorCheckerVideo_Source = new ReadOnlyCollection<IColorDefinition>(new IColorDefinition[]
        {
            new ColorDefinition_xyYn(0.405964255, 0.45234778, 0.544988661, name: "Yellow - S"),
            new ColorDefinition_xyYn(0.38072778, 0.421148726, 0.184623594, name: "Yellow - D"),
            new ColorDefinition_xyYn(0.458264254, 0.327708068, 0.208746498, name: "Red - S"),
            new ColorDefinition_xyYn(0.421314696, 0.332008588, 0.080795055, name: "Red - D"),
            new ColorDefinition_xyYn(0.307336917, 0.227449271, 0.261049847, name: "Magenta - S"),
            new ColorDefinition_xyYn(0.310774905, 0.241286612, 0.085808618, name: "Magenta - D"),
            new ColorDefinition_xyYn(0.211600845, 0.194056016, 0.156276402, name: "Blue - S"),
            new ColorDefinition_xyYn(0.223533344, 0.207955875, 0.069156032, name: "Blue - D"),
            new ColorDefinition_xyYn(0.249265195, 0.334096448, 0.502912535, name: "Cyan - S"),
            new ColorDefinition_xyYn(0.257128833, 0.333793007, 0.158755392, name: "Cyan - D"),
            new ColorDefinition_xyYn(0.324070354, 0.474135808, 0.406654364, name: "Green - S"),
            new ColorDefinition_xyYn(0.3187426,   0.446659791, 0.129996887, name: "Green - D"),
            new ColorDefinition_xyYn(0.36929761,  0.355298093, 0.065454222, name: "2R15"),
            new ColorDefinition_xyYn(0.375190458, 0.362191696, 0.338243141, name: "1Y07"),
            new ColorDefinition_xyYn(0.407904061, 0.371954211, 0.151707501, name: "1R12"),
            new ColorDefinition_xyYn(0.394142549, 0.369875517, 0.261272178, name: "1Y09"),
            new ColorDefinition_xyYn(0.362955275, 0.358152482, 0.421950731, name: "2Y04"),
            new ColorDefinition_xyYn(0.356857126, 0.352707817, 0.473420339, name: "2Y01"),
            new ColorDefinition__White_LStar(        "N 9.25", Formulas.Yn_To_L(0.925)),  // Standard Grey Target!
            new ColorDefinition__White_LStar(        "N 9.0",  Formulas.Yn_To_L(0.900)),  // Standard Grey Target!
            new ColorDefinition__White_LStar(        "N 8.5",  Formulas.Yn_To_L(0.850)),  // Standard Grey Target!
            new ColorDefinition__White_LStar(        "N 7.0",  Formulas.Yn_To_L(0.700)),  // Standard Grey Target!
            new ColorDefinition__White_LStar(        "N 5.5",  Formulas.Yn_To_L(0.550)),  // Standard Grey Target!
            new ColorDefinition__White_LStar(        "N 3.0",  Formulas.Yn_To_L(0.300)),  // Standard Grey Target!
            new ColorDefinition__White_LStar(        "N 2.5",  Formulas.Yn_To_L(0.250)),  // Standard Grey Target!
            new ColorDefinition__White_LStar(        "N 2.25", Formulas.Yn_To_L(0.225)),  // Standard Grey Target!
            new ColorDefinition__White_LStar(        "N 2.0",  Formulas.Yn_To_L(0.200)),  // Standard Grey Target!
            new ColorDefinition__White_LStar(        "N 1.8",  Formulas.Yn_To_L(0.180)),  // Standard Grey Target!
        });

        /// <summary>17 "Enhanced" Color Checker Target Subset (Just Fleshtones).</summary>
        public static ReadOnlyCollection<IColorDefinition> ColorCheckerSG_Fleshtone_Source = new ReadOnlyCollection<IColorDefinition>(new IColorDefinition[]
        {
            new ColorDefinition_Lab(                 "2E", 31.91,   18.62,   21.99),
            new ColorDefinition_Lab(                 "2F", 63.42,   20.19,   19.22),
            new ColorDefinition_Lab(                 "2K", 85.17,   10.89,   17.26),
            new ColorDefinition_Lab(                 "5D", 85.15,   13.48,    6.82),
            new ColorDefinition_Lab(                 "7E", 76.51,   20.81,   22.72),
            new ColorDefinition_Lab(                 "7F", 63.60,   14.44,   26.07),
            new ColorDefinition_Lab(                 "7G", 43.77,   16.46,   27.12),
            new ColorDefinition_Lab(                 "7H", 67.34,   14.45,   16.90),
            new ColorDefinition_Lab(                 "7I", 44.54,   26.27,   38.93),
            new ColorDefinition_Lab(                 "7J", 63.43,   25.44,   26.25),
            new ColorDefinition_Lab(                 "8D", 64.37,   20.82,   18.92),
            new ColorDefinition_Lab(                 "8E", 72.79,   29.15,   24.18),
            new ColorDefinition_Lab(                 "8F", 64.37,   14.50,   17.05),
            new ColorDefinition_Lab(                 "8G", 64.39,   17.00,   16.59),
            new ColorDefinition_Lab(                 "8H", 64.69,   16.95,   18.57),
            new ColorDefinition_Lab(                 "8I", 35.91,   16.59,   26.46),
            new ColorDefinition_Lab(                 "8J", 65.75,   22.06,   27.82)
        });
        #endregion ColorChecker

        #region P3 Primaries

        /// <summary>3 Native P3 Pure Primaries.</summary>
        public static ReadOnlyCollection<IColorDefinition> P3_Primaries = new ReadOnlyCollection<IColorDefinition>(new IColorDefinition[]
        {
            new ColorDefinition_xyYn(0.68, 0.320, 1.0, name: "DCI Red"),
            new ColorDefinition_xyYn(0.265,0.690, 1.0, name: "DCI Green"),
            new ColorDefinition_xyYn(0.15, 0.060, 1.0, name: "DCI Blue")
        });
        #endregion P3 Primaries
    }
}
