/*
 * Holds a collection of RingVolumes items that also passes on property-change events from
 * measurements, plus a point type that pairs one RGB index triple with its XYZ and L*a*b* values
 * and labels where that triple sits on the RGB cube. The collection raises
 * MeasurementPropertyChanged whenever OnMeasureDataPropertyChanged is called, so the collection
 * can be handed out as the single event source. It also reflects over RingVolumes once and caches
 * the result for later calls. RGB_XYZ_LAB classifies its indices against a min and max level when
 * it is built.
 */
using System.Reflection;
using MvvmHelpers;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using static Cal.CalIO.Utility;
using CalAppPlatform;
using CalBinding;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Data;

namespace Cal.CalIO.ColorSpace
{
    public class GamutRingVolumes : ObservableRangeCollection<RingVolumes>, IMeasureCollection
    {

        public event PropertyChangedEventHandler MeasurementPropertyChanged;
        /// <summary>
        /// Re-raises the event with the original sender, so listeners see the measurement object
        /// that changed and not this collection.
        /// </summary>
        public void OnMeasureDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.MeasurementPropertyChanged != null)
                this.MeasurementPropertyChanged(sender, e);
        }
        /// <summary>
        /// Property names in this list are removed from the reflected set returned below.
        /// </summary>
        private static List<string> NonDataProperties = new List<string>
        {
        };
        /// <summary>
        /// Static cache, so it is filled once and shared by every instance; later changes to
        /// NonDataProperties are not picked up after the first call.
        /// </summary>
        private static PropertyInfo[] propertyInfos = null;
        internal virtual PropertyInfo[] GetGamutRingVolumesDataProperties()
        {
            // System.Reflection.PropertyInfo object reflection is expensive. Cache its data.
            if (propertyInfos == null)
            {
                var dsProps = typeof(RingVolumes).GetProperties().ToList();
                foreach (var tempName in NonDataProperties)
                {
                    var tempProp = dsProps.FirstOrDefault(b => b.Name == tempName);
                    if (tempProp != null)
                        dsProps.Remove(tempProp);
                }

                // Sorting by name gives callers a stable order, because GetProperties does not
                // promise any particular order.
                propertyInfos = dsProps.OrderBy(p => p.Name).ToArray();
            }
            return propertyInfos;
        }

        public GamutRingVolumes()
        {
        }
    }

    /// <summary>
    /// One point of the RGB cube with its tristimulus and Lab values; the corner and edge flags are
    /// set only by the constructors, from the min and max levels passed in.
    /// </summary>
    public class RGB_XYZ_LAB
    {
        public int R;
        public int G;
        public int B;
        public double stim_r;
        public double stim_g;
        public double stim_b;
        public double X;
        public double Y;
        public double Z;
        public double L;
        public double a;
        public double b;

        public bool IsColorCorner;
        public bool isColorEdge;
        public bool IsWhite;
        public bool IsBlack;
        public string Key { get { return GetRGBKey(R, G, B); } }
        /// <summary>
        /// Builds the dictionary key used for cube points, for example 255, 0 and 128 give
        /// "255,0,128".
        /// </summary>
        public static string GetRGBKey(int r, int g, int b)
        {
            return string.Format("{0},{1},{2}", r, g, b);
        }
        /// <summary>
        /// Runs the classifying constructor first, then stores the given L, a and b.
        /// </summary>
        public RGB_XYZ_LAB(int r_RGB, int g_RGB, int b_RGB, double Xn, double Yn, double Zn, double L, double A, double B, int min = 0, int max = 255)
            : this(r_RGB, g_RGB, b_RGB, Xn, Yn, Zn, min, max)
        {
            this.L = L;
            this.a = A;
            this.b = B;
        }
        public RGB_XYZ_LAB(int r_RGB, int g_RGB, int b_RGB, double Xn, double Yn, double Zn, int min = 0, int max = 255)
        {
            this.R = r_RGB;
            this.G = g_RGB;
            this.B = b_RGB;

            X = Xn;
            Y = Yn;
            Z = Zn;

            // "round" marks a channel at the minimum level and "full" a channel at the maximum,
            // for example with the default 0..255 range, R=0 gives roundR.
            var roundR = (R == min);
            var fullR = (R == max);
            var fullG = (G == max);
            var roundG = (G == min);
            var fullB = (B == max);
            var roundB = (B == min);


            // White and black take priority over corner, so (255,255,255) is only IsWhite, while
            // (255,0,0) or (0,255,255) has every channel at an extreme and becomes IsColorCorner.
            if (fullR && fullG && fullB)
                IsWhite = true;
            else if (roundR && roundG && roundB)
                IsBlack = true;
            else if ((fullR || roundR)
                && (fullG || roundG)
                && (fullB || roundB))
                IsColorCorner = true;

            // An edge point has one channel at min and another at max, for example (0,128,255) via
            // roundR and B==max; white and black never qualify, but every other corner does.
            if (roundR && (G == max || B == max) ||
                roundG && (R == max || B == max) ||
                roundB && (G == max || R == max))
                isColorEdge = true;
        }
    }
}
