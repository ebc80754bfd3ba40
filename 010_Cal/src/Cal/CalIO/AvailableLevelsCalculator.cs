/*
 * Narrows calibration level sets, each a bit mask over code values, to those a source can show,
 * maps masks back to level sets and families, and picks a level set that covers a chosen group of
 * target points. The three Update methods each build a mask of supported code values from the
 * source's patterns and pass it to GetAvailableLevels. That method gathers every family's
 * currentLevels and keeps those whose depth and video flag match and whose bits all fall inside
 * the mask. GetExactLevels and CalculateBestLevels first adjust the targets for the black and
 * white requirements, then use FindSupportedMasks to keep the sets that contain every target. The
 * first wants an exact match and registers a new family when none fits; the second takes the
 * smallest covering set.
 */
using CalAppPlatform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    public class AvailableLevelsCalculator
    {

        /// <summary>
        /// The white window's pattern mask is used unchanged as the supported set.
        /// </summary>
        public static CalLevels[] UpdateGrayscaleLevelsAvailable(IEnumerable<CalLevelsFamily> AllLevelFamilies, SourceLevels currentSourceLevels,
            bool is8bit, bool isVideoLevels)
        {
            BitArray supportedGrayscaleMask = currentSourceLevels.WhiteWindowLevels.PatternMask;
            return GetAvailableLevels(AllLevelFamilies, supportedGrayscaleMask, is8bit, isVideoLevels);
        }

        public static CalLevels[] UpdateGamutRampLevelsAvailable(IEnumerable<CalLevelsFamily> AllLevelFamilies, SourceLevels currentSourceLevels,
            bool is8bit, bool isVideoLevels)
        {
            BitArray supportedGrayscaleMask;
            // The color field mask is preferred whenever it has any set bit; otherwise the color
            // window mask decides.
            if (currentSourceLevels.ColorFieldLevels.PatternMask.CountActiveBits() > 0)
            {
                supportedGrayscaleMask = currentSourceLevels.ColorFieldLevels.PatternMask;
            }
            else
            {
                supportedGrayscaleMask = currentSourceLevels.ColorWindowLevels.PatternMask;
            }
            // The black index is the code value for 0% at this depth and range, so single-point
            // sets sitting on black are dropped.
            var adjustedLevels = PruneLevelsForBlackOnly(GetAvailableLevels(AllLevelFamilies, supportedGrayscaleMask, is8bit, isVideoLevels), Utility.GetBitFromPercent(0, is8bit, isVideoLevels));
            return adjustedLevels;
        }

        public static CalLevels[] UpdateCubeRampLevelsAvailable(IEnumerable<CalLevelsFamily> AllLevelFamilies, SourceLevels currentSourceLevels,
            bool is8bit, bool isVideoLevels)
        {
            BitArray supportedGrayscaleMask;
            // With RGB command input every code value is supported (256 for 8-bit, 1024 for
            // 10-bit). Otherwise only the 100% code value is, so only sets whose one bit is white
            // pass.
            if (currentSourceLevels.IsCommandRGB)
            {
                supportedGrayscaleMask = is8bit ? new BitArray(256, true) : new BitArray(1024, true);
            }
            else
            {
                supportedGrayscaleMask = is8bit ? new BitArray(256, false) : new BitArray(1024, false);
                supportedGrayscaleMask[Utility.GetBitFromPercent(100, is8bit, isVideoLevels)] = true;
            }
            return GetAvailableLevels(AllLevelFamilies, supportedGrayscaleMask, is8bit, isVideoLevels);
        }

        /// <summary>
        /// Output order follows family order, then each family's currentLevels order, and a set
        /// listed in two families appears twice. The supported mask must have the same length as
        /// the level masks, because BitArray.And rejects arrays of different lengths.
        /// </summary>
        private static CalLevels[] GetAvailableLevels(IEnumerable<CalLevelsFamily> AllLevelFamilies, BitArray supportedGrayscaleMask, bool is8Bit, bool isVideoLevel)
        {
            List<CalLevels> avaliableLevels = new List<CalLevels>();
            foreach (CalLevelsFamily levelFamily in AllLevelFamilies)
            {
                avaliableLevels.AddRange(levelFamily.currentLevels);
            }

            int bits = is8Bit ? 8 : 10;
            return avaliableLevels.Where(level =>
                level.BitDepth == bits &&
                level.IsVideo == isVideoLevel &&
                IsLevelSupported(level.PatternMask, supportedGrayscaleMask)).ToArray();
        }

        /// <summary>
        /// Needs an exact mask match plus matching depth and video flag. It returns the first hit
        /// in family order, or null when no family has one.
        /// </summary>
        public static CalLevels GetLevelsFromMask(IEnumerable<CalLevelsFamily> AllLevelFamilies, BitArray currentMask, bool func8Bit, bool funcVideoLevel)
        {
            int bit = func8Bit ? 8 : 10;
            foreach (CalLevelsFamily levelFamily in AllLevelFamilies)
            {
                var matched = levelFamily.currentLevels.FirstOrDefault(level =>
                    level.IsVideo == funcVideoLevel &&
                    level.BitDepth == bit &&
                    Utility.CompareBitArrays(level.PatternMask, currentMask));

                if (matched != null) return matched;
            }
            return null;
        }

        /// <summary>
        /// Unlike the overload above, this does not filter on bit depth or video flag. It returns
        /// the first exact mask match in list order, or null.
        /// </summary>
        public static CalLevels GetLevelsFromMask(IEnumerable<CalLevels> allLevels, BitArray currentMask)
        {
            foreach (CalLevels level in allLevels)
            {
                    if (Utility.CompareBitArrays(level.PatternMask, currentMask))
                    {
                        return level;
                    }
            }
            return null;
        }

        /// <summary>
        /// Runs the same search as GetLevelsFromMask but returns the family that owns the match.
        /// </summary>
        public static CalLevelsFamily GetLevelsFamilyFromGrayscale(List<CalLevelsFamily> AllLevelFamilies, BitArray currentMask, bool func8Bit, bool funcVideoLevel)
        {
            int bit = func8Bit ? 8 : 10;
            foreach (CalLevelsFamily levelFamily in AllLevelFamilies)
            {
                var matched = levelFamily.currentLevels.FirstOrDefault(level =>
                    level.IsVideo == funcVideoLevel &&
                    level.BitDepth == bit &&
                    Utility.CompareBitArrays(level.PatternMask, currentMask));

                if (matched != null) return levelFamily;
            }
            return null;
        }

        /// <summary>
        /// Tries, in order: the same family, any clipping ramp, any two-point balance, then an
        /// identical mask. If all of these fail, or there was no old selection, it falls back to
        /// the first entry, so an empty list throws at the final indexing.
        /// </summary>
        public static CalLevels GetBestLevelMatch(CalLevels oldSelectedLevel, IList<CalLevels> AvailableLevels)
        {
            CalLevels matchedLevel = null;
            if (oldSelectedLevel != null)
            {
                // This compares references, so an old level with a null family matches the first
                // available level that also has a null family.
                matchedLevel = AvailableLevels.FirstOrDefault(level => level.LevelFamily == oldSelectedLevel.LevelFamily);
                if (matchedLevel == null && oldSelectedLevel.LevelFamily != null && oldSelectedLevel.LevelFamily.IsClippingRamp)
                {
                    matchedLevel = AvailableLevels.FirstOrDefault(level => level.LevelFamily.IsClippingRamp);
                }
                if (matchedLevel == null && oldSelectedLevel.LevelFamily != null && oldSelectedLevel.LevelFamily.IsTwoPointBalance)
                {
                    matchedLevel = AvailableLevels.FirstOrDefault(level => level.LevelFamily.IsTwoPointBalance);
                }
                if (matchedLevel == null)
                {
                    matchedLevel = AvailableLevels.FirstOrDefault(level => Utility.CompareBitArrays(oldSelectedLevel.PatternMask, level.PatternMask));
                }
            }
            if (matchedLevel == null)
            {
                matchedLevel = AvailableLevels[0];
            }

            return matchedLevel;
        }

        private static bool IsLevelSupported(BitArray levelToTest, BitArray supportedLevels)
        {
            // Cloning keeps the caller's mask intact, because And changes the array in place. The
            // result equals the original only if every set bit is also supported: {3,7} against
            // {3,5,7} passes, while {3,9} fails.
            BitArray clone = (BitArray)levelToTest.Clone();
            clone.And(supportedLevels);
            return Utility.CompareBitArrays(clone, levelToTest);
        }

        /// <summary>
        /// Multi-point sets are kept no matter which bits they use.
        /// </summary>
        private static CalLevels[] PruneLevelsForBlackOnly(CalLevels[] levels, int blackLevel)
        {
            List<CalLevels> avaliableLevels = new List<CalLevels>();
            foreach (CalLevels level in levels)
            {
                if (level.PatternMask.CountActiveBits() == 1) // Only display a single bit Solid Color window if it isn't black
                {
                    if (!level.PatternMask[blackLevel])
                    {
                        avaliableLevels.Add(level);
                    }
                }
                else // Always display a custom level set
                {
                    avaliableLevels.Add(level);
                }
            }
            return avaliableLevels.ToArray();
        }

        public static CalLevels GetExactLevels(BitArray targetPoints, IList<CalLevels> availableLevels, IOptions options,
            ConfigurationManager configManager)
        {
            // With no targets there is nothing to match, so null is returned before any lookup.
            if (targetPoints.CountActiveBits() == 0)
            {
                return null;
            }

            // Works on a copy so that the forced black and white bits never reach the caller's
            // array.
            BitArray modifiedTargets = new BitArray(targetPoints);

            InteractiveRequirement.CheckState(options, out bool hasWhite, out bool hasBlack);

            int black = Utility.GetBitFromPercent(0, options.Is8Bit, options.IsVideoLevels);
            int white = Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);

            bool hasNonWhiteBits = false;
            // Any set bit above the white index means targets beyond 100%, and in that case white
            // is not added automatically.
            for (int i = white + 1; i < modifiedTargets.Length; i++)
            {
                if (modifiedTargets[i])
                {
                    hasNonWhiteBits = true;
                    break;
                }
            }

            // Add black to targets if selected
            if (hasBlack)
            {
                // Black is only ever added here. A black target the caller set stays set even when
                // the black requirement is off, unlike in CalculateBestLevels.
                modifiedTargets[black] = true;
            }
            // Add white to targets if selected and there are no levels above white
            if (hasWhite && !hasNonWhiteBits)
            {
                modifiedTargets[white] = true;
            }

            // Each candidate contains every target, so a candidate with the same bit count has
            // exactly the target mask. The loop below therefore finds an exact match.
            CalLevels[] localLimiterLevelsToUse = FindSupportedMasks(availableLevels, modifiedTargets);

            var numberOfSelectedPoints = modifiedTargets.CountActiveBits();
            CalLevels appropriateLevels = null;
            foreach (CalLevels level in localLimiterLevelsToUse)
            {
                if (level.PatternMask.CountActiveBits() == numberOfSelectedPoints)
                {
                    appropriateLevels = level;
                    break;
                }
            }

            if(appropriateLevels == null)
            {
                // With no exact match, a new family keyed by the empty Guid and named by point
                // count wraps the target mask. It is registered with configManager, so every call
                // that reaches this branch adds another family.
                var autoLevelFamily = new CalLevelsFamily() { Name = Localizer.LOC($"AutoCal {numberOfSelectedPoints} Point"), Key = Guid.Empty.ToString() };
                appropriateLevels = new CalLevels()
                {
                    LevelFamily = autoLevelFamily,
                    IsVideo = options.IsVideoLevels,
                    BitDepth = options.Is8Bit ? 8 : 10,
                    PatternMask = modifiedTargets
                };
                autoLevelFamily.currentLevels = new CalLevels[] { appropriateLevels };
                configManager.AddLevelFamily(autoLevelFamily);
            }

            return appropriateLevels;
        }

        public static CalLevels CalculateBestLevels(BitArray targetPoints, IList<CalLevels> availableLevels, IOptions options)
        {
            // Returns null for empty targets, and also below when no available set covers every
            // target.
            if(targetPoints.CountActiveBits() == 0)
            {
                return null;
            }

            // Copies the targets so the caller's mask is left unchanged.
            BitArray modifiedTargets = new BitArray(targetPoints);

            InteractiveRequirement.CheckState(options, out bool hasWhite, out bool hasBlack);

            int black = Utility.GetBitFromPercent(0, options.Is8Bit, options.IsVideoLevels);
            int white = Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);

            bool hasNonWhiteBits = false;
            for (int i = white + 1; i < modifiedTargets.Length; i++)
            {
                if (modifiedTargets[i])
                {
                    hasNonWhiteBits = true;
                    break;
                }
            }

            // Always modify the black bit depending on the state of the Black Interactive Requiremnt
            modifiedTargets[black] = hasBlack;

            // Add white to targets if selected and there are no levels above white
            if(hasWhite && !hasNonWhiteBits)
            {
                modifiedTargets[white] = true;
            }

            CalLevels[] localLimiterLevelsToUse = FindSupportedMasks(availableLevels, modifiedTargets);

            // Get the limiter set that has the least amount of points
            var minimumNumberOfPoints = int.MaxValue;
            CalLevels bestLimiterSet = null;
            foreach (CalLevels level in localLimiterLevelsToUse)
            {
                var numberOfPoints = level.PatternMask.CountActiveBits();
                // Strict less-than means ties keep the earliest set in list order: with counts 5,
                // 3, 3 the first 3-point set wins.
                if (numberOfPoints < minimumNumberOfPoints)
                {
                    minimumNumberOfPoints = numberOfPoints;
                    bestLimiterSet = level;
                }
            }

            return bestLimiterSet;
        }

        /// <summary>
        /// Returns the sets that contain all required points, the reverse of IsLevelSupported's
        /// subset test. For required {2,4}, a set {2,3,4} matches and {2,3} does not. The copy
        /// keeps each level's own mask unchanged by And.
        /// </summary>
        public static CalLevels[] FindSupportedMasks(IList<CalLevels> availableLevels, BitArray requiredPoints)
        {
            List<CalLevels> matches = new List<CalLevels>();
            foreach(CalLevels level in availableLevels)
            {
                BitArray testMask = new BitArray(level.PatternMask);
                testMask.And(requiredPoints);
                if(Utility.CompareBitArrays(requiredPoints, testMask))
                {
                    matches.Add(level);
                }
            }
            return matches.ToArray();
        }

        public static CubeDescription_XML FindNewCubeDescriptionFromBitmask(string oldMask, IEnumerable<CubeDescription_XML> descriptions)
        {
            // Only luminance ramp descriptions are considered. Their pattern mask strings are
            // compared to oldMask by ordinal string equality, and the first match, or null, is
            // returned.
            return descriptions.Where(desc => desc.CubeType == CubeDescriptionTypes.LuminanceRampType).ToList().FirstOrDefault(desc => desc.LuminanceLevels.PatternMaskString == oldMask);
        }
    }
}
