using CalAppPlatform;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;

namespace Cal.CalIO
{
    /* DLC_ProfileEstimation
     * 
     * An DLC estimator of expected time remaining, interpolated linearly from
     * the number of points still to go.
     */
    public class DLC_ProfileEstimation
    {
        /// <summary>Known points to be estimated.</summary>
        static double[] PointsToGo = new double[] { 17944, 14008, 11295, 5920, 3566, 3059, 2477, 2015, 1752, 1519, 1207, 1128, 960, 916, 806, 467, 259, 165, 150, 96, 90, 36, 20, 0, -20 };
        /// <summary>
        /// Both tables are paired index by index and must stay the same length, with PointsToGo
        /// descending. The trailing 0 and -20 entries let an overshoot past zero still interpolate,
        /// for example -20 to go gives -10.
        /// </summary>
        static double[] PointsAtStart = new double[] { 1761, 1607, 1707, 1576, 1410, 1363, 1280, 1130, 1023, 970, 789, 742, 635, 613, 547, 353, 221, 144, 124, 81, 80, 30, 10, 0, -10 };
        /// <summary> Estimates, initialized with a 90% percentile + 5% of remaining times.</summary>
        public static MathNet.Numerics.Interpolation.IInterpolation RemainingEst = LinearSpline.Interpolate(PointsToGo, PointsAtStart);

        /// <summary>
        /// These are fractions, not percents, and they run in descending order: .21 is 21%, down to
        /// .005, which is half a percent.
        /// </summary>
        public static double[] GenerationPercents = new double[] {  .21, .12, .07, .045, .025, .01, .005 };
    }

    /// <summary>Info for Stop or continue behavior of profiler.</summary>
    public class ProfileDLC_Parameters
    {
        /// <summary>Delta-E threshold for comparing details against profile points desired.</summary>  
        public double dE_Threshold = .5;
        /// <summary>The Delta-E formula used for comparing details against profile points desired.</summary>  
        public DeltaEFormulas dE_Formula = DeltaEFormulas.dE2000;
        /// <summary>Base interpolated count.</summary>
        public int BasePoints;
        /// <summary>DLC points added since interpolated base.</summary>
        public int UsedDLC_Points;
        /// <summary>Max points we will generate.</summary>  
        public int TotalPoints = Int32.MaxValue;

        /// <summary>Total point read in is base points + used DLC points.</summary>
        public int TotalPointsRead => BasePoints + UsedDLC_Points;
        /// <summary>How many expected points remain (based on total count expected).</summary>
        public int TotalRemainingPoints => TotalPoints - TotalPointsRead;
        /// <summary>How many Points did DLC expect to add to profile above BasePoints.</summary>
        public int TotalDLC_Points => TotalPoints - BasePoints;
        /// <summary>Maximum minutes to allow for generation.</summary>  
        public int MaxMinutes;

        /// <summary>Tracking of index into the points to see points required version this nodes handles.</summary>  
        public Dictionary<UInt64, DLC_Node> GenerationTracker = new Dictionary<UInt64, DLC_Node>();
        /// <summary>Records for each modeling percent point of # of points required to see.</summary>  
        public List<int> PointsFound = new List<int>();
    }

    /// <summary>True dE are recorded in any nodes generated below</summary>
    public class DLC_Node
    {
        /// <summary>
        /// Key used in GenerationTracker. Parent holds the Index of another node in the same
        /// dictionary.
        /// </summary>
        public UInt64 Index;
        public double dEValue;
        public UInt64 Parent;
        public bool FinalNode;
        public bool OriginalNode;
    }

    /// <summary> DLC_GenInfo 
    /// Describes min, max and average dE provided by all patches in given generation.</summary>
    public class DLC_GenInfo
    {
        /// <summary>Min number for this generation.</summary>
        public double dE_Min { get; private set; }
        /// <summary>Max number for this generation.</summary>>
        public double dE_Max { get; private set; }

        /// <summary>
        /// Min starts at MaxValue and Max starts at MinValue, so the first AddNodeMeasure replaces
        /// both. Until a measure is added they keep these sentinel values.
        /// </summary>
        public DLC_GenInfo()
        {
            dE_Min = System.Double.MaxValue;
            dE_Max = System.Double.MinValue;
        }
        /// <summary>
        /// Sums are kept instead of the values themselves, so the average and RMS cost nothing per
        /// node. For example, dE 1 and 3 give a sum of 4 and a square sum of 10, so the average is
        /// 2 and the RMS is sqrt(5), about 2.24.
        /// </summary>
        public void AddNodeMeasure(double dE)
        {
            NodeCount++;
            dESum += dE;
            dESquareSum += (dE * dE);
            dE_Min = Math.Min(dE, dE_Min);
            dE_Max = Math.Max(dE, dE_Max);
        }

        /// <summary>Avegraged dE, Sum/Count of all dE</summary>>
        public double dE_Avg => dESum / NodeCount;
        /// <summary>RMS dE Generated for this node by instruments: sqrt(SumOfSquares / Count)</summary>>
        public double dE_RMS => Math.Pow((dESquareSum / NodeCount), .5);

        /// <summary>
        /// While NodeCount is zero, dE_Avg and dE_RMS divide by zero and come out NaN.
        /// </summary>
        private int NodeCount;
        private double dESum, dESquareSum;
    }
}
