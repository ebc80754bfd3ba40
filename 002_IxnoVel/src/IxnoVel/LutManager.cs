/*
 * Holds red, green and blue lookup values keyed by 8-bit index and turns them into full ramps by
 * interpolation. Initialize samples a raw ramp at the chosen indexes, scaling each index to the
 * raw ramp's bit depth, and records those indexes. GetRamp and SwitchIndexes then fit
 * interpolators through the stored values against those recorded indexes. The three dictionaries
 * and LutIndexes are shared state that must stay in step, with one entry per channel for every
 * index. Initialize must run before GetRamp, because LutIndexes is unset until then.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CalAppPlatform;
using MathNet.Numerics.Interpolation;
using Cal.CalIO;

namespace IxnoVel
{
    using ClientPlatform;

    public class LutManager
    {
        int bitWidth;
        int bitDepth;

        /// <summary>
        /// The bit width sets the output ramp length in GetRamp as 1 &lt;&lt; bitWidth. The
        /// dictionaries start empty and LutIndexes stays null until Initialize runs.
        /// </summary>
        public LutManager(int bitWidth, int bitDepth)
        {
            this.bitWidth = bitWidth;
            this.bitDepth = bitDepth;
            RedValues = new Dictionary<ushort, uint>();
            GreenValues = new Dictionary<ushort, uint>();
            BlueValues = new Dictionary<ushort, uint>();
        }

        /// <summary>
        /// Chains to a width of 8, so GetRamp on this instance yields 256 entries, then fills the
        /// tables from the raw ramp.
        /// </summary>
        public LutManager(IList<ushort> LutIndexes, IRamp rawData, bool isVideo) : this(8, 16)
        {
            this.Initialize(LutIndexes, rawData, isVideo);
        }

        private ReadOnlyCollection<ushort> _LutIndexes;
        public ReadOnlyCollection<ushort> LutIndexes
        {
            get { return this._LutIndexes; }
        }

        private void SwitchIndexes(IList<ushort> newIndexes)
        {
            // The values are sorted by key but paired with LutIndexes in stored order, so they
            // line up only when the indexes are ascending. ToList copies them before the
            // dictionaries are cleared below.
            var x = RedValues.OrderBy(obj => obj.Key).Select(obj => (double)obj.Value).ToList();
            var y = GreenValues.OrderBy(obj => obj.Key).Select(obj => (double)obj.Value).ToList();
            var z = BlueValues.OrderBy(obj => obj.Key).Select(obj => (double)obj.Value).ToList();
            var width = (ushort)(this.IsVideo ? 16 : 0);
            var padding = 0d;

            IInterpolation r, g, b;
            Splines.SetupRampWithAnchors(LutIndexes.Select(val => (double)val).ToList(), x, y, z, true, true, true, width, padding, out r, out g, out b);
            RedValues.Clear();
            GreenValues.Clear();
            BlueValues.Clear();
            // Resamples the fitted curves at each new index. A duplicate index makes
            // Dictionary.Add throw, which leaves the tables partly filled and LutIndexes
            // unchanged.
            foreach (var index in newIndexes)
            {
                RedValues.Add(index, (uint)Math.Round(r.Interpolate(index)));
                GreenValues.Add(index, (uint)Math.Round(g.Interpolate(index)));
                BlueValues.Add(index, (uint)Math.Round(b.Interpolate(index)));
            }
            this._LutIndexes = new ReadOnlyCollection<ushort>(newIndexes);
        }

        public Dictionary<ushort, uint> RedValues { get; private set; }
        public Dictionary<ushort, uint> GreenValues { get; private set; }
        public Dictionary<ushort, uint> BlueValues { get; private set; }

        public IRamp GetRamp()
        {
            var x = RedValues.OrderBy(obj => obj.Key).Select(obj => (double)obj.Value).ToList();
            var y = GreenValues.OrderBy(obj => obj.Key).Select(obj => (double)obj.Value).ToList();
            var z = BlueValues.OrderBy(obj => obj.Key).Select(obj => (double)obj.Value).ToList();
            var width = (ushort)(this.IsVideo ? 16 : 0);
            var padding = 0d;

            IInterpolation r, g, b;
            Splines.SetupRampWithAnchors(LutIndexes.Select(val => (double)val).ToList(), x, y, z, true, true, true, width, padding, out r, out g, out b);

            RAMP rampData = new RAMP();
            // With bitWidth 8 this is 256, so the curves are evaluated at every integer from 0 to
            // 255 and each result is rounded to the nearest whole value.
            var size = 1 << this.bitWidth;
            rampData.Red = new ushort[size];
            rampData.Green = new ushort[size];
            rampData.Blue = new ushort[size];

            for (int i = 0; i < size; i++)
            {
                rampData.Red[i] = (ushort)Math.Round(r.Interpolate(i));
                rampData.Green[i] = (ushort)Math.Round(g.Interpolate(i));
                rampData.Blue[i] = (ushort)Math.Round(b.Interpolate(i));
            }

            return rampData;
        }

        private void SetLutIndexes(IList<ushort> indexes, bool isVideo)
        {
            this.IsVideo = isVideo;
            this.SwitchIndexes(indexes);
        }

        public bool IsVideo { get; private set; }

        public bool IsInitialized { get; private set; }

        public void Initialize(IList<ushort> indexes, IRamp rawData, bool isVideo)
        {
            this.IsVideo = isVideo;
            this.RedValues = new Dictionary<ushort, uint>();
            this.GreenValues = new Dictionary<ushort, uint>();
            this.BlueValues = new Dictionary<ushort, uint>();

            // Bit depth of the raw ramp, derived from its number of entries.
            var rawDataDepth = (int)Math.Round(Math.Log(rawData.Red.Length) / Math.Log(2));

            // A raw ramp with 1024 entries gives a depth of 10, and 256 entries gives 8, so each
            // 8-bit index is mapped into that range before lookup. A duplicate index makes Add
            // throw before IsInitialized is set.
            foreach (var index in indexes)
            {
                // Zoom from an 8-bit space to the raw ramp's bit space
                var depthIndex = AppUtility.Shift_Bit(index, 8, rawDataDepth);

                this.RedValues.Add(index, (uint)rawData.Red[depthIndex]);
                this.GreenValues.Add(index, (uint)rawData.Green[depthIndex]);
                this.BlueValues.Add(index, (uint)rawData.Blue[depthIndex]);
            }

            this._LutIndexes = new ReadOnlyCollection<ushort>(indexes);
            this.IsInitialized = true;
        }
    }
}
