namespace LansaVex
{
    /// <summary>
    /// What each factory record version holds: how many backlight levels have white, red, green
    /// and blue readings, which grey levels were measured, and whether an AMS sensor block follows.
    /// </summary>
    public static class VersionDataPoints
    {
        /// <summary>Code levels, from black, measured as grey, red, green and blue at the reference backlight.</summary>
        private static readonly ushort[] MeasuredLevels = { 0, 64, 128, 192, 255 };

        /// <summary>Code levels the Telsalor ramp shaping works between.</summary>
        public static readonly ushort[] TELSALOR_Levels = { 0, 8, 16, 24, 32 };

        /// <summary>Code levels the SI2 ramp shaping works between.</summary>
        public static readonly ushort[] SI2_Levels = { 0, 8, 16, 24, 32 };

        public static bool SupportsAms(DataStructureVersions version)
        {
            return version == DataStructureVersions.Version2Revision0AMS || version == DataStructureVersions.Version3Revision1AMS;
        }

        public static int GetBackLightWRGBCount(DataStructureVersions version)
        {
            switch (version)
            {
                case DataStructureVersions.Version3Revision0:
                case DataStructureVersions.Version3Revision1:
                case DataStructureVersions.Version3Revision1AMS:
                    return 4;
                default:
                    return 3;
            }
        }

        public static ushort[] GetLevelsArrayVerion(DataStructureVersions version)
        {
            return (ushort[])MeasuredLevels.Clone();
        }

        /// <summary>
        /// The 8-bit luminance ramp a sensor calibration measures for a record version: its grey
        /// levels.
        /// </summary>
        public static Cal.CalIO.CubeDescription_XML GetCubeLevelsForVersion(DataStructureVersions version)
        {
            var levels = new Cal.CalIO.CalLevels();
            levels.BitDepth = 8;
            levels.IsVideo = false;
            levels.PatternMask = new System.Collections.BitArray(256, false);
            foreach (ushort level in GetLevelsArrayVerion(version))
                levels.PatternMask[level] = true;
            return new Cal.CalIO.CubeDescription_XML
            {
                Key = "SensorCal" + version,
                CubeType = Cal.CalIO.CubeDescriptionTypes.LuminanceRampType,
                LuminanceLevels = levels
            };
        }
    }
}
