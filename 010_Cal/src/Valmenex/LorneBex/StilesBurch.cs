/*
 * Provides two fixed tables of colour matching curves, one for a two-degree observer and one for a
 * ten-degree observer, each wrapped in a StandardColorMatchingFunction. The static constructor
 * fills both tables once, on first use of the class, and they can only be read after that. The
 * property setters are private, and each list sits behind a ReadOnlyCollection of immutable
 * SpectrumXYZ points. Entries are listed in rising wavelength at a 5 nm step. Each of the three
 * curves drops below zero somewhere, so the tables are not plain non-negative weights.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valmenex.LorneBex
{
    /// <summary>
    /// Static and internal, so the tables are shared across the process and reachable only from
    /// this assembly. Nothing here depends on call order, beyond the runtime running the static
    /// constructor before the first property read.
    /// </summary>
    internal static class StilesBurch
    {
        /// <summary>
        /// The two-degree table has 69 points from 390 to 730 nm. X peaks at 2.87 at 600 nm, Y
        /// reaches 1.05 from 535 to 545 nm, and Z peaks at 0.998 at 445 nm. Its range stops at 730
        /// nm, short of the 830 nm end reached by the ten-degree table and by SpectrumReadData's
        /// placeholder spectra. Code that walks both tables by index, or assumes they share a
        /// range, must allow for the 20 extra points in the ten-degree table.
        /// </summary>
        public static StandardColorMatchingFunction TwoDegObserver { get; private set; }

        /// <summary>
        /// The ten-degree table has 89 points from 390 to 830 nm. X peaks at 3.1673 at 600 nm, Y at
        /// 1.0517 at 540 nm and Z at 1.0019 at 445 nm. From 745 nm on, values are written partly in
        /// exponent form, and X falls to 4.55E-06 at 830 nm, so the far-red tail adds very little
        /// to any weighted sum.
        /// </summary>
        public static StandardColorMatchingFunction TenDegObserver { get; private set; }

        /// <summary>
        /// Runs once, before the first access to either property. If building a table threw, the
        /// runtime would raise TypeInitializationException on every later use of the class. Each
        /// SpectrumXYZ takes the wavelength first and then X, Y and Z, so every row below reads nm,
        /// X, Y, Z from left to right.
        /// </summary>
        static StilesBurch()
        {
            // Sign changes in the two-degree rows: X is positive up to 440 nm (0.0148), negative
            // from 445 nm (-0.00234) to 525 nm (-0.0352), and positive again from 530 nm (0.106).
            // Y is negative up to 440 nm, positive from 445 to 645 nm, and negative again from 650
            // nm. Z is positive up to 525 nm, negative from 530 to 645 nm, and slightly positive
            // again from 650 nm. A weighted sum over these rows can therefore subtract as well as
            // add.
            TwoDegObserver = new StandardColorMatchingFunction(new ReadOnlyCollection<SpectrumXYZ>(
                new List<SpectrumXYZ>
                {
                    new SpectrumXYZ(390,	0.00184,	-0.000454,	0.0122),
                    new SpectrumXYZ(395,	0.00462,	-0.00105,	0.0311),
                    new SpectrumXYZ(400,	0.00963,	-0.00217,	0.0624),
                    new SpectrumXYZ(405,	 0.0190,	-0.00443,	0.1320),
                    new SpectrumXYZ(410,	 0.0308,	-0.00720,	0.2280),
                    new SpectrumXYZ(415,	 0.0425,	-0.0126,	0.3590),
                    new SpectrumXYZ(420,	 0.0517,	-0.0167,	0.5240),
                    new SpectrumXYZ(425,	 0.0528,	-0.0212,	0.6860),
                    new SpectrumXYZ(430,	 0.0443,	-0.0199,	0.7960),
                    new SpectrumXYZ(435,	 0.0322,	-0.0161,	0.8950),
                    new SpectrumXYZ(440,	 0.0148,	-0.00735,	0.9640),
                    new SpectrumXYZ(445,	-0.00234,	0.00137,	0.9980),
                    new SpectrumXYZ(450,	-0.0291,	 0.0196,	0.9190),
                    new SpectrumXYZ(455,	-0.0607,	 0.0435,	0.8250),
                    new SpectrumXYZ(460,	-0.0962,	  0.0710,	0.7860),
                    new SpectrumXYZ(465,   -0.138,	   0.11,	0.6670),
                    new SpectrumXYZ(470,   -0.175,	   0.151,	0.6110),
                    new SpectrumXYZ(475,   -0.213,	   0.198,	0.4880),
                    new SpectrumXYZ(480,   -0.238,	   0.240,	0.3620),
                    new SpectrumXYZ(485,   -0.257,	   0.280,	0.2660),
                    new SpectrumXYZ(490,   -0.277,	   0.334,	0.1960),
                    new SpectrumXYZ(495,   -0.291,	   0.405,	0.1470),
                    new SpectrumXYZ(500,   -0.295,	   0.491,	0.107),
                    new SpectrumXYZ(505,   -0.297,	   0.597,	0.0767),
                    new SpectrumXYZ(510,   -0.268,	   0.702,	0.0502),
                    new SpectrumXYZ(515,   -0.217,	   0.809,	0.0288),
                    new SpectrumXYZ(520,   -0.148,	   0.911,	0.0133),
                    new SpectrumXYZ(525,  -0.0352,	   0.985,	0.00212),
                    new SpectrumXYZ(530,	 0.106,	   1.03,	-0.00416),
                    new SpectrumXYZ(535,	 0.26,	   1.05,	-0.00830),
                    new SpectrumXYZ(540,	 0.42,	   1.05,	-0.0122),
                    new SpectrumXYZ(545,	 0.593,	   1.05,	-0.0140),
                    new SpectrumXYZ(550,	 0.79,	   1.04,	-0.0147),
                    new SpectrumXYZ(555,	 1.01,	   0.998,	-0.0149),
                    new SpectrumXYZ(560,	 1.23,	   0.938,	-0.0146),
                    new SpectrumXYZ(565,	 1.47,	   0.88,	-0.0138),
                    new SpectrumXYZ(570,	 1.75,	   0.828,	-0.0127),
                    new SpectrumXYZ(575,	 2.02,	   0.747,	-0.0114),
                    new SpectrumXYZ(580,	 2.27,	   0.649,	-0.00993),
                    new SpectrumXYZ(585,	 2.49,	   0.563,	-0.00841),
                    new SpectrumXYZ(590,	 2.67,	   0.477,	-0.00702),
                    new SpectrumXYZ(595,   2.81,	   0.385,	-0.00574),
                    new SpectrumXYZ(600,   2.87,	   0.301,	-0.00427),
                    new SpectrumXYZ(605,   2.85,	   0.229,	-0.00291),
                    new SpectrumXYZ(610,   2.76,	   0.166,	-0.00227),
                    new SpectrumXYZ(615,   2.6,	   0.114,	-0.002),
                    new SpectrumXYZ(620,   2.37,	  0.0747,	-0.00151),
                    new SpectrumXYZ(625,   2.11,	  0.0465,	-0.000938),
                    new SpectrumXYZ(630,   1.81,	   0.0263, -0.000553),
                    new SpectrumXYZ(635,   1.52,	   0.0127, -0.000317),
                    new SpectrumXYZ(640,   1.25,	  0.00450, -0.000143),
                    new SpectrumXYZ(645,   1.01,	  0.00009660, -0.00000408),
                    new SpectrumXYZ(650,	   0.786,	  -0.00196,	0.000111),
                    new SpectrumXYZ(655,	   0.597,	  -0.00263,	0.000192),
                    new SpectrumXYZ(660,	   0.443,	  -0.00263,	0.000227),
                    new SpectrumXYZ(665,	   0.324,	  -0.00230,	0.000215),
                    new SpectrumXYZ(670,	   0.235,	  -0.00187,	0.000164),
                    new SpectrumXYZ(675,	   0.169,	  -0.00144,	0.0000972),
                    new SpectrumXYZ(680,	   0.121,	  -0.00108,	0.0000510),
                    new SpectrumXYZ(685,	  0.0858,	-0.00079,	0.0000353),
                    new SpectrumXYZ(690,	  0.0603,	-0.000568,	0.0000312),
                    new SpectrumXYZ(695,	  0.0415,	-0.000393,	0.0000245),
                    new SpectrumXYZ(700,	  0.0281,	-0.000262,	0.0000165),
                    new SpectrumXYZ(705,	  0.0191,	-0.000175,	0.0000111),
                    new SpectrumXYZ(710,	  0.0133,	-0.000121,	0.0000087),
                    new SpectrumXYZ(715,	 0.00941,	-0.0000858, 0.00000744),
                    new SpectrumXYZ(720,	 0.00652,	-0.0000577,	0.00000611),
                    new SpectrumXYZ(725,	 0.00454,	-0.0000390, 0.00000503),
                    new SpectrumXYZ(730,	 0.00317,	-0.0000265, 0.00000413),
                } ));

            // The ten-degree rows change sign at the same boundaries. X turns negative between 440
            // nm (0.0323) and 445 nm (-0.0044) and positive again at 530 nm (0.127). Y is positive
            // from 445 nm (0.0024) to 645 nm (0.000078) and negative from 650 nm (-0.001368). Z
            // turns negative at 530 nm (-0.0043) and positive again at 650 nm (0.0000237). Rows
            // run in ascending 5 nm steps with no gaps, laid out like the two-degree table up to
            // 730 nm.
            TenDegObserver = new StandardColorMatchingFunction(new ReadOnlyCollection<SpectrumXYZ>(
                new List<SpectrumXYZ>
                {
                    new SpectrumXYZ(390,	0.0015,	-0.0004,	0.0062),
                    new SpectrumXYZ(395,	0.0038,	-0.0010,	0.0161),
                    new SpectrumXYZ(400,	0.0089,	-0.0025,	0.0400),
                    new SpectrumXYZ(405,	0.0188,	-0.0059,	0.0906),
                    new SpectrumXYZ(410,	0.035,	-0.0119,	0.1802),
                    new SpectrumXYZ(415,	0.0531,	-0.0201,	0.3088),
                    new SpectrumXYZ(420,	0.0702,	-0.0289,	0.4670),
                    new SpectrumXYZ(425,	0.0763,	-0.0338,	0.6152),
                    new SpectrumXYZ(430,	0.0745,	-0.0349,	0.7638),
                    new SpectrumXYZ(435,	0.0561,	-0.0276,	0.8778),
                    new SpectrumXYZ(440,	0.0323,	-0.0169,	0.9755),
                    new SpectrumXYZ(445,	-0.0044,	0.0024,	1.0019),
                    new SpectrumXYZ(450,	-0.0478,	0.0283,	0.9996),
                    new SpectrumXYZ(455,	-0.0970,	0.0636,	0.9139),
                    new SpectrumXYZ(460,	-0.1586,	0.1082,	0.8297),
                    new SpectrumXYZ(465,   -0.2235,	   0.1617,	0.7417),
                    new SpectrumXYZ(470,   -0.2848,	   0.2201,	0.6134),
                    new SpectrumXYZ(475,   -0.3346,	   0.2796,	0.4720),
                    new SpectrumXYZ(480,   -0.3776,	   0.3428,	0.3495),
                    new SpectrumXYZ(485,   -0.4136,	   0.4086,	0.2564),
                    new SpectrumXYZ(490,   -0.4317,	   0.4716,	0.1819),
                    new SpectrumXYZ(495,   -0.4452,	   0.5491,	0.1307),
                    new SpectrumXYZ(500,   -0.4350,	   0.6260,	0.0910),
                    new SpectrumXYZ(505,   -0.4140,	   0.7097,	0.0580),
                    new SpectrumXYZ(510,   -0.3673,	   0.7935,	0.0357),
                    new SpectrumXYZ(515,   -0.2845,	   0.8715,	0.0200),
                    new SpectrumXYZ(520,   -0.1855,	   0.9477,	0.0095),
                    new SpectrumXYZ(525,   -0.0435,	   0.9945,	0.0007),
                    new SpectrumXYZ(530,	0.127,	   1.0203, -0.00430),
                    new SpectrumXYZ(535,	0.3129,	   1.0375, -0.00640),
                    new SpectrumXYZ(540,	0.5362,	   1.0517, -0.00820),
                    new SpectrumXYZ(545,	0.7722,	   1.0390, -0.00940),
                    new SpectrumXYZ(550,   1.0059,	   1.0029, -0.00970),
                    new SpectrumXYZ(555,   1.2710,	   0.9698, -0.00970),
                    new SpectrumXYZ(560,   1.5574,	   0.9162, -0.00930),
                    new SpectrumXYZ(565,   1.8465,	   0.8571, -0.00870),
                    new SpectrumXYZ(570,   2.1511,	   0.7823, -0.00800),
                    new SpectrumXYZ(575,   2.4250,	  0.6953,	-0.00730),
                    new SpectrumXYZ(580,   2.6574,	   0.5966, -0.00630),
                    new SpectrumXYZ(585,   2.9151,	     0.5063, -0.00537),
                    new SpectrumXYZ(590,   3.0779,	  0.4203,  -0.00445),
                    new SpectrumXYZ(595,   3.1613,	  0.3360,  -0.00357),
                    new SpectrumXYZ(600,   3.1673,	  0.2591,  -0.00277),
                    new SpectrumXYZ(605,   3.1048,	  0.1917,  -0.00208),
                    new SpectrumXYZ(610,   2.9462,	   0.1367, -0.00150),
                    new SpectrumXYZ(615,   2.7194,	   0.0938, -0.00103),
                    new SpectrumXYZ(620,   2.4526,	  0.0611, -0.00068),
                    new SpectrumXYZ(625,   2.1700,	  0.0371, -0.000442),
                    new SpectrumXYZ(630,   1.8358,	   0.0215, -0.000272),
                    new SpectrumXYZ(635,   1.5179,	   0.0112, -0.000141),
                    new SpectrumXYZ(640,   1.2428,	   0.00440,	-0.0000549),
                    new SpectrumXYZ(645,   1.0070,	   0.000078	,-0.0000022),
                    new SpectrumXYZ(650,	0.7827	,	  -0.001368,	0.0000237),
                    new SpectrumXYZ(655,	0.5934,	  -0.001988,	0.0000286),
                    new SpectrumXYZ(660,	0.4442,	  -0.002168,	0.0000261),
                    new SpectrumXYZ(665,	0.3283,	  -0.002006,	0.0000225),
                    new SpectrumXYZ(670,	0.2394,	  -0.001642,	0.0000182),
                    new SpectrumXYZ(675,	0.1722,	  -0.001272,	0.0000139),
                    new SpectrumXYZ(680,	0.1221,	  -0.000947,	0.0000103),
                    new SpectrumXYZ(685,	0.0853,	  -0.000683,	0.00000738),
                    new SpectrumXYZ(690,	0.0586,	  -0.000478,	0.00000522),
                    new SpectrumXYZ(695,	0.0408,	  -0.000337,	0.00000367),
                    new SpectrumXYZ(700,	0.0284,	  -0.000235,	0.00000256),
                    new SpectrumXYZ(705,   0.0197,	  -0.000163,	0.00000176),
                    new SpectrumXYZ(710,   0.0135,	  -0.000111,	0.0000012),
                    new SpectrumXYZ(715,   0.00924,	-0.0000748,  0.000000817),
                    new SpectrumXYZ(720,   0.00638,	-0.0000508,	 0.000000555),
                    new SpectrumXYZ(725,   0.00441,	-0.0000344,	 0.000000375),
                    new SpectrumXYZ(730,   0.00307,	-0.0000234,	 0.000000254),
                    new SpectrumXYZ(735,   0.00214,	-0.0000159,	 0.000000171),
                    new SpectrumXYZ(740,   0.00149,	-0.0000107,	 0.000000116),
                    new SpectrumXYZ(745,   0.00105,	-7.23E-06,   7.85E-08),
                    new SpectrumXYZ(750,   7.39E-04,	-4.87E-06,   5.31E-08),
                    new SpectrumXYZ(755,   5.23E-04,	-3.29E-06,   3.60E-08),
                    new SpectrumXYZ(760,   3.72E-04,	-2.22E-06,   2.44E-08),
                    new SpectrumXYZ(765,   2.65E-04,	-1.50E-06,   1.65E-08),
                    new SpectrumXYZ(770,   1.9E-04,	-1.02E-06,   1.12E-08),
                    new SpectrumXYZ(775,   1.36E-04,	-6.88E-07,   7.53E-09),
                    new SpectrumXYZ(780,  9.84E-05,	-4.65E-07,   5.07E-09),
                    new SpectrumXYZ(785,  7.13E-05,	-3.12E-07,   3.40E-09),
                    new SpectrumXYZ(790,  5.18E-05,	-2.08E-07,   2.27E-09),
                    new SpectrumXYZ(795,  3.77E-05,	-1.37E-07,  1.50E-09),
                    new SpectrumXYZ(800,  2.76E-05,	-8.8E-08,	9.86E-10),
                    new SpectrumXYZ(805,  2.03E-05,	-5.53E-08,	6.39E-10),
                    new SpectrumXYZ(810,  1.49E-05,	-3.36E-08,	4.07E-10),
                    new SpectrumXYZ(815,  1.10E-05,	-1.96E-08,	2.53E-10),
                    new SpectrumXYZ(820,  8.18E-06,	-1.09E-08,	1.52E-10),
                    new SpectrumXYZ(825,  6.09E-06,	-5.70E-09,	8.64E-11),
                    new SpectrumXYZ(830,  4.55E-06,	-2.77E-09,	4.42E-11)

                } ));
        }
    }
}
