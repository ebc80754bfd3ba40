/*
 * Holds a gamut measurement run of eight patterns, tracks which patterns are enabled and measured,
 * and turns six of the readings into gamut coverage percentages. The constructor enables all eight
 * patterns in patternMask and adds the color and percentage names to the base property names.
 * PropertyNames and GetPropertyValue then serve those names to field displays. Initialization
 * checks read IsSet on points looked up by pattern index, while cursor moves set PatternCursor
 * under SyncRoot. The last pattern, index 7, serves as the reference. Each coverage property
 * re-reads list positions 1 to 6 on every get and returns 0 until all six are set.
 */
using System.Collections;
using Cal;
using CalAppPlatform;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Point = System.Windows.Point;

namespace Cal.CalIO
{
    public class GamutDataSet : XYZ_CalDataSet, ISwatchDataSet
    {
        /// <summary>
        /// Built once in the constructor as the base names followed by the nine extra names and
        /// returned as is by PropertyNames, so anything indexed against that list depends on this
        /// order.
        /// </summary>
        protected string[] fullPropertyNames;

        /// <summary>
        /// Sizes the pattern mask; index colorSteps - 1, that is 7, is the one GoToReference,
        /// AtReference and CurrentDataInitialized treat as the reference pattern.
        /// </summary>
        const int colorSteps = 8;
        public Dictionary<int, double[]> IR;

        /// <summary>
        /// XYZ Dataset
        /// </summary>
        /// <param name="colorspace"><seealso cref="Colorspace"/></param>
        /// <see cref="RunType.Gamut"/>
        internal GamutDataSet(Colorspace colorspace, IOptionsProvider options)
          : base(options, new GamutCollection(colorspace), RunType.Gamut, typeof(GamutMeasureDataPoint))
        {
            // Every pattern starts enabled, and UpdateActiveDataPoints runs only after the mask
            // exists so that it sees all eight bits.
            patternMask = new BitArray(colorSteps);
            patternMask.SetAll(true);
            UpdateActiveDataPoints();

            List<string> namelst = new List<string>();
            // Computed properties of this class, appended after the base names so they appear as
            // extra columns at the end.
            string[] additionnames = new string[] { nameof(CurrentColor), nameof(Percent_xy), nameof(Percent_uv), nameof(Percent709_xy), nameof(Percent709_uv),
                                                      nameof(PercentP3_xy), nameof(PercentP3_uv), nameof(Percent2020_xy), nameof(Percent2020_uv) };
            namelst.AddRange(thePropertyNames);
            namelst.AddRange(additionnames);
            fullPropertyNames = namelst.ToArray();

            IR = new Dictionary<int, double[]>();
        }

        /// <summary>
        /// checks to see if all data for this dataset has been initialized
        /// </summary>
        /// <returns>true if all data is initialized</returns>
        internal override bool AllDataInitialized()
        {
            lock (SyncRoot)
            {
                // Only enabled patterns are checked, so a disabled pattern counts as done even if
                // never measured; with all bits set and index 3 unset, the loop returns false at t
                // = 3.
                for (int t = 0; t <= patternMask.Count - 1; t++)
                {
                    if (patternMask[t])
                    {
                        if (!CheckData(t))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Check if current data has been initialized
        /// </summary>
        /// <returns>Whether the calibrator has been "readied" for the dataset type</returns>
        internal override bool CurrentDataInitialized()
        {
            // With native gamma on, the current pattern alone is not enough: the reference at
            // index 7 must also be measured, so the result is false whenever index 7 is unset,
            // wherever the cursor is.
            if (theOptionsProvider.Options.GamutUseNativeGamma)
            {
                if (!CheckData(patternMask.Count - 1))
                {
                    return false;
                }
            }

            return CheckData(PatternCursor);
        }

        /// <summary>
        /// checks for valid data at a given index
        /// </summary>
        /// <param name="index">index to check</param>
        /// <returns>true if data at index is valid</returns>
        private bool CheckData(int index)
        {
            // Looks the point up by pattern index rather than by list position.
            return Measurements.GetByPatternIndex(index).IsSet;
        }

        /// <summary>
        /// move cursor to a specific color
        /// </summary>
        /// <param name="color">color to move cursor to</param>
        public GamutColor CurrentColor => (CurrentSingleMeasure as GamutMeasureDataPoint).Color;

        /// <summary>
        /// The enum value cast to int is used directly as the pattern index, so GamutColor
        /// numbering has to match the pattern order; no range check is made and the result is
        /// always true.
        /// </summary>
        public bool GoToColor(GamutColor color)
        {
            lock (SyncRoot)
            {
                PatternCursor = (int)color;
                return true;
            }
        }

        /// <summary>
        /// get the single measure point associated with a specific color
        /// </summary>
        /// <param name="color">color to retrieve</param>
        /// <returns>matching <see cref="MeasureDataPoint"/></returns>
        public MeasureDataPoint GetSingleMeasure(GamutColor color)
        {
#pragma warning disable S1067 // Expressions should not be too complex
            // Found by a linear scan comparing each point's color; LINQ First throws
            // InvalidOperationException when no point has that color instead of returning null.
            return Measurements.First(point => (point as GamutMeasureDataPoint).Color == color);
#pragma warning restore S1067 // Expressions should not be too complex
        }

        /// <summary>
        /// move cursor to reference point.  return false if reference point is not set (not measured but is needed)
        /// </summary>
        /// <returns>true if move successful</returns>
        internal bool GoToReference()
        {
            lock (SyncRoot)
            {
                // Tests the mask bit, meaning whether the reference pattern is enabled, not
                // whether it has a reading; when it is disabled the cursor is left where it was.
                if (patternMask[patternMask.Count - 1]) //is item measured?
                {
                    PatternCursor = patternMask.Count - 1;
                    // Listeners are notified only when the cursor actually moved to the reference.
                    OnCursorMoved();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// move multiple gamut arrays to reference point.  return false if reference point is not set in even one (not measured but is needed)
        /// </summary>
        /// <returns>true if move all at reference</returns>
        internal static bool GoToReference(GamutDataSet[] gamutData)
        {
            // Stops at the first dataset whose reference is disabled; datasets earlier in the
            // array have already been moved and stay at their reference. An empty array gives
            // true.
            for (int index = 0; index < gamutData.Length; index++)
            {
                if (!gamutData[index].GoToReference())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// check to see if at reference point
        /// </summary>
        internal bool AtReference
        {
            get
            {
                // Only the cursor position is compared with index 7; neither the mask nor the
                // measurement state is consulted.
                if (PatternCursor == patternMask.Count - 1)  //is item measured?
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Coverage against the primaries chosen in the GamutCoordinates option. Measurements at
        /// list positions 1 to 6 must all be set, otherwise 0 is returned; position 0 plays no part
        /// in the calculation.
        /// </summary>
        public double Percent_xy
        {
            get
            {
                if ((Measurements[1] as MeasureDataPoint).IsSet && (Measurements[2] as MeasureDataPoint).IsSet && (Measurements[3] as MeasureDataPoint).IsSet &&
                    (Measurements[4] as MeasureDataPoint).IsSet && (Measurements[5] as MeasureDataPoint).IsSet && (Measurements[6] as MeasureDataPoint).IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(theOptionsProvider.Options.GamutCoordinates, Measurements[1] as MeasureDataPoint, Measurements[2] as MeasureDataPoint, Measurements[3] as MeasureDataPoint, Measurements[4] as MeasureDataPoint, Measurements[5] as MeasureDataPoint, Measurements[6] as MeasureDataPoint);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Same six-point check as Percent_xy, but the area is computed in uv coordinates by
        /// Calc_uv_Coverage.
        /// </summary>
        public double Percent_uv
        {
            get
            {
                if ((Measurements[1] as MeasureDataPoint).IsSet && (Measurements[2] as MeasureDataPoint).IsSet && (Measurements[3] as MeasureDataPoint).IsSet &&
                    (Measurements[4] as MeasureDataPoint).IsSet && (Measurements[5] as MeasureDataPoint).IsSet && (Measurements[6] as MeasureDataPoint).IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(theOptionsProvider.Options.GamutCoordinates, Measurements[1] as MeasureDataPoint, Measurements[2] as MeasureDataPoint, Measurements[3] as MeasureDataPoint, Measurements[4] as MeasureDataPoint, Measurements[5] as MeasureDataPoint, Measurements[6] as MeasureDataPoint);
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// This and the five properties below repeat the same six-point check, swapping only the
        /// fixed reference primaries (Rec709_sRGB, DCI_P3, Rec2020) and the xy or uv calculation; a
        /// 0 therefore means incomplete data, not zero coverage.
        /// </summary>
        public double Percent709_xy
        {
            get
            {
                if ((Measurements[1] as MeasureDataPoint).IsSet && (Measurements[2] as MeasureDataPoint).IsSet && (Measurements[3] as MeasureDataPoint).IsSet &&
                    (Measurements[4] as MeasureDataPoint).IsSet && (Measurements[5] as MeasureDataPoint).IsSet && (Measurements[6] as MeasureDataPoint).IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.Rec709_sRGB, Measurements[1] as MeasureDataPoint, Measurements[2] as MeasureDataPoint, Measurements[3] as MeasureDataPoint, Measurements[4] as MeasureDataPoint, Measurements[5] as MeasureDataPoint, Measurements[6] as MeasureDataPoint);
                }
                else
                {
                    return 0;
                }
            }
        }
            public double Percent709_uv
        {
            get
            {
                if ((Measurements[1] as MeasureDataPoint).IsSet && (Measurements[2] as MeasureDataPoint).IsSet && (Measurements[3] as MeasureDataPoint).IsSet &&
                    (Measurements[4] as MeasureDataPoint).IsSet && (Measurements[5] as MeasureDataPoint).IsSet && (Measurements[6] as MeasureDataPoint).IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.Rec709_sRGB, Measurements[1] as MeasureDataPoint, Measurements[2] as MeasureDataPoint, Measurements[3] as MeasureDataPoint, Measurements[4] as MeasureDataPoint, Measurements[5] as MeasureDataPoint, Measurements[6] as MeasureDataPoint);
                }
                else
                {
                    return 0;
                }
            }
        }

            public double PercentP3_xy
        {
            get
            {
                if ((Measurements[1] as MeasureDataPoint).IsSet && (Measurements[2] as MeasureDataPoint).IsSet && (Measurements[3] as MeasureDataPoint).IsSet &&
                    (Measurements[4] as MeasureDataPoint).IsSet && (Measurements[5] as MeasureDataPoint).IsSet && (Measurements[6] as MeasureDataPoint).IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.DCI_P3, Measurements[1] as MeasureDataPoint, Measurements[2] as MeasureDataPoint, Measurements[3] as MeasureDataPoint, Measurements[4] as MeasureDataPoint, Measurements[5] as MeasureDataPoint, Measurements[6] as MeasureDataPoint);
                }
                else
                {
                    return 0;
                }
            }
        }
            public double PercentP3_uv
        {
            get
            {
                if ((Measurements[1] as MeasureDataPoint).IsSet && (Measurements[2] as MeasureDataPoint).IsSet && (Measurements[3] as MeasureDataPoint).IsSet &&
                    (Measurements[4] as MeasureDataPoint).IsSet && (Measurements[5] as MeasureDataPoint).IsSet && (Measurements[6] as MeasureDataPoint).IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.DCI_P3, Measurements[1] as MeasureDataPoint, Measurements[2] as MeasureDataPoint, Measurements[3] as MeasureDataPoint, Measurements[4] as MeasureDataPoint, Measurements[5] as MeasureDataPoint, Measurements[6] as MeasureDataPoint);
                }
                else
                {
                    return 0;
                }
            }
        }

            public double Percent2020_xy
        {
            get
            {
                if ((Measurements[1] as MeasureDataPoint).IsSet && (Measurements[2] as MeasureDataPoint).IsSet && (Measurements[3] as MeasureDataPoint).IsSet &&
                    (Measurements[4] as MeasureDataPoint).IsSet && (Measurements[5] as MeasureDataPoint).IsSet && (Measurements[6] as MeasureDataPoint).IsSet)
                {
                    return GamutCoverageArea.Calc_xy_Coverage(GamutPrimaryTypes.Rec2020, Measurements[1] as MeasureDataPoint, Measurements[2] as MeasureDataPoint, Measurements[3] as MeasureDataPoint, Measurements[4] as MeasureDataPoint, Measurements[5] as MeasureDataPoint, Measurements[6] as MeasureDataPoint);
                }
                else
                {
                    return 0;
                }
            }
        }

            public double Percent2020_uv
        {
            get
            {
                if ((Measurements[1] as MeasureDataPoint).IsSet && (Measurements[2] as MeasureDataPoint).IsSet && (Measurements[3] as MeasureDataPoint).IsSet &&
                    (Measurements[4] as MeasureDataPoint).IsSet && (Measurements[5] as MeasureDataPoint).IsSet && (Measurements[6] as MeasureDataPoint).IsSet)
                {
                    return GamutCoverageArea.Calc_uv_Coverage(GamutPrimaryTypes.Rec2020, Measurements[1] as MeasureDataPoint, Measurements[2] as MeasureDataPoint, Measurements[3] as MeasureDataPoint, Measurements[4] as MeasureDataPoint, Measurements[5] as MeasureDataPoint, Measurements[6] as MeasureDataPoint);
                }
                else
                {
                    return 0;
                }
            }
        }

        public override string[] PropertyNames
        {
            get {   return fullPropertyNames; }
        }

        /// <summary>
        /// CurrentColor is answered here as a text field holding the enum name of the current
        /// point's color, read once at call time; every other name goes to the base lookup.
        /// CurrentSingleMeasure must be a GamutMeasureDataPoint for the cast to yield a color.
        /// </summary>
        public override IFieldValue GetPropertyValue(string propertyName)
        {
            if (propertyName == nameof(CurrentColor))
            {
                return new StringFieldValue((CurrentSingleMeasure as GamutMeasureDataPoint).Color.ToString(), null, null);
            }
            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Seven display colors, returned as a new array on every read.
        /// </summary>
        public System.Drawing.Color[] ActiveDataPointColors
        {
            get
            {
                return new System.Drawing.Color[] { System.Drawing.Color.White, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Blue, System.Drawing.Color.Cyan, System.Drawing.Color.Magenta, System.Drawing.Color.Yellow };
            }
        }

        // simplify code with pre-cached property list
        private static PropertyInfo[] _DataSetProps = typeof(GamutDataSet).GetProperties();
        /// <summary>
        /// Reflection over the public properties of GamutDataSet, including inherited ones, runs
        /// once for the type and is shared by all instances, so the Percent properties and
        /// CurrentColor can be found by name.
        /// </summary>
        protected override PropertyInfo[] DataSetProps => _DataSetProps;
    }
}
