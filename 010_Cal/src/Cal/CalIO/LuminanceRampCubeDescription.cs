using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// A cube built on the luminance levels of a cube description: the same levels on each axis,
    /// plus the points the calibration adds while it runs (dynamic points).
    /// </summary>
    public class LuminanceRampCubeDescription : ICubeDescription
    {
        readonly CubeDescription_XML description;
        readonly List<ulong> dynamicPoints = new List<ulong>();

        public LuminanceRampCubeDescription(CubeDescription_XML description)
        {
            this.description = description;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get { return description.Key; } }
        public bool Is8Bit { get { return description.LuminanceLevels.BitDepth == 8; } }
        public bool IsVideo { get { return description.LuminanceLevels.IsVideo; } }
        public BitArray WhiteRamp { get { return description.LuminanceLevels.PatternMask; } }

        public BitArray GetChromaPoints()
        {
            return WhiteRamp;
        }

        public ReadOnlyCollection<ICubeDetailDescription> DetailOptions { get; } = new ReadOnlyCollection<ICubeDetailDescription>(new List<ICubeDetailDescription>());
        public ICubeDetailDescription SelectedDetailOption { get; set; }

        /// <summary>
        /// Colour space indexes added while calibrating, in the order first added.
        /// </summary>
        public ReadOnlyCollection<ulong> DynamicPoints { get { return dynamicPoints.AsReadOnly(); } }

        public void AddDynamicPoints(IEnumerable<ulong> points)
        {
            dynamicPoints.AddRange(points.Where(point => !dynamicPoints.Contains(point)).Distinct().ToList());
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DynamicPoints)));
        }

        public IEnumerable<int> GetCubeIndexes()
        {
            return WhiteRamp.GetActiveBitIndexes();
        }

        public CurrentCubeDescription_XML GetSaveState()
        {
            return new CurrentCubeDescription_XML() { Key = description.Key };
        }

        public void Restore(CurrentCubeDescription_XML savedState)
        {
        }
    }
}
