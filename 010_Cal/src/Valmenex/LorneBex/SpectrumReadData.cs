/*
 * Holds one spectral measurement as wavelength/intensity pairs sorted by wavelength, together with
 * the observer curve and illuminant used with it. Each constructor fills Readings, and the
 * Readings setter rebuilds ChartingReads, a step-shaped copy that repeats each sample at the end
 * of its band. Data comes from a live read, a saved XML record or a zero placeholder, and
 * GetSaveData writes the same pairs back out in the layout the XML constructor reads.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Valmenex.LorneBex
{
    public class SpectrumReadData : INotifyPropertyChanged, ISpectralData
    {
        private ReadOnlyCollection<WaveLengthData> _Readings;
        private IEnumerable<SpectrumXYZ> _ObserverCurve;

        /// <summary>
        /// Spacing between the first two samples, used as the band width of every sample in
        /// ChartingReads; it stays 0 in the read and restore constructors when there are fewer than
        /// two samples.
        /// </summary>
        public double ReadWidth { get; private set; }

        public ReadOnlyCollection<WaveLengthData> ChartingReads { get; private set; }

        public Illuminant MeasurementIlluminant { get; private set; }

        /// <summary>
        /// Set true by the read and restore constructors; it stays false for the placeholder
        /// constructor.
        /// </summary>
        internal bool HasData { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        #region constructors

        /// <summary>
        /// With placeholderData true this builds 48 zero samples from 360 to 830 nm every 10 nm;
        /// with false it builds only the two end points and one 470 nm band between them, so the
        /// chart draws one flat segment.
        /// </summary>
        public SpectrumReadData(ReadOnlyCollection<SpectrumXYZ> observerCurve, Illuminant measurementIlluminant, bool placeholderData)
        {
            this.ReadWidth = 10.0;
            List<WaveLengthData> tempNodes = new List<WaveLengthData>();

            if (placeholderData)
            {
                for (int i = 360; i <= 830; i += 10)
                {
                    tempNodes.Add(new WaveLengthData(i, 0.0));
                }
            }
            else
            {
                ReadWidth = 470.0;

                tempNodes.Add(new WaveLengthData(360.0, 0.0));
                tempNodes.Add(new WaveLengthData(830.0, 0.0));
            }

            // ReadWidth is assigned before this line because the Readings setter builds
            // ChartingReads from it.
            this.Readings = new ReadOnlyCollection<WaveLengthData>(tempNodes);
            this.ObserverCurve = observerCurve;
            this.MeasurementIlluminant = measurementIlluminant;
        }

        public SpectrumReadData(ISpectrumDataSource readResult)
        {
            this.HasData = true;

            if (readResult.SpectrumData.Count > 1)
            {
                // The width comes from the first two entries as the source lists them, before the
                // sort below; for example, 380 and 390 give 10.
                this.ReadWidth = readResult.SpectrumData[1].NM - readResult.SpectrumData[0].NM;
            }

            this.Readings = new ReadOnlyCollection<WaveLengthData>(readResult.SpectrumData.OrderBy(tempNode => tempNode.NM).ToList());

            // Live and restored reads always use the two-degree observer's display-width curves,
            // copied into a new list.
            this.ObserverCurve = StandardObserver.TwoDegObserver.ColorMatchingCurvesDisplayWidth.ToList();
            MeasurementIlluminant = readResult.MeasurementIlluminant;
        }

        internal SpectrumReadData(XML_DataSet_SpectrumData restoreData)
        {
            this.HasData = true;

            List<WaveLengthData> tempNodes = new List<WaveLengthData>();

            // If the array lengths differ, no samples are kept at all, and ReadWidth then stays 0.
            if (restoreData.Intesity.Length == restoreData.Nanometer.Length)
            {
                for (int i = 0; i < restoreData.Intesity.Length; i++)
                {
                    tempNodes.Add(new WaveLengthData(restoreData.Nanometer[i], restoreData.Intesity[i]));
                }
            }

            tempNodes = tempNodes.OrderBy(tempNode => tempNode.NM).ToList();

            if (tempNodes.Count > 1)
            {
                // Subtracting as decimal gives an exact width such as 390.1 - 380.1 = 10, where
                // double subtraction can leave a tiny remainder.
                this.ReadWidth = (double)((decimal)tempNodes[1].NM - (decimal)tempNodes[0].NM);
            }

            this.Readings = new ReadOnlyCollection<WaveLengthData>(tempNodes);

            this.ObserverCurve = StandardObserver.TwoDegObserver.ColorMatchingCurvesDisplayWidth.ToList();
            this.MeasurementIlluminant = Illuminants.GetIlluminant(restoreData.IlluminantType);
        }

        #endregion

        #region public properties

        public ReadOnlyCollection<WaveLengthData> Readings
        {
            get
            {
                return _Readings;
            }
            private set
            {
                _Readings = value;
                this.SetChartingReads();
            }
        }

        public IEnumerable<SpectrumXYZ> ObserverCurve
        {
            get
            {
                return _ObserverCurve;
            }
            internal set
            {
                // Raises PropertyChanged only when a different instance is assigned; an equal but
                // separate collection still counts as a change.
                if (!ReferenceEquals(_ObserverCurve, value))
                {
                    _ObserverCurve = value;
                    OnPropertyChanged("ObserverCurve");
                }
            }
        }

        #endregion

        /// <summary>
        /// Adds two points for each sample, one at NM and one just below NM + ReadWidth, both
        /// carrying that sample's intensity and XYZ, so a line chart draws flat steps. For example,
        /// a 500 nm sample with width 10 adds points at 500 and about 509.99999999999. The 1e-11
        /// offset keeps a step's end from sharing an x value with the next sample's start.
        /// </summary>
        public void SetChartingReads()
        {
            List<WaveLengthData> tempNodes = new List<WaveLengthData>();

            foreach (WaveLengthData node in this.Readings)
            {
                double ntm = node.NM + ReadWidth - 0.00000000001;

                tempNodes.Add(new WaveLengthData(node.NM, node.Intensity) { X = node.X, Y = node.Y, Z = node.Z });
                tempNodes.Add(new WaveLengthData(ntm, node.Intensity) { X = node.X, Y = node.Y, Z = node.Z });
            }

            this.ChartingReads = new ReadOnlyCollection<WaveLengthData>(tempNodes);
        }

        /// <summary>
        /// Nanometer and Intesity line up by position, which is how the XML constructor pairs them
        /// again; IsColorspaceIndex is always true and index is stored as given.
        /// </summary>
        internal XML_DataSet_SpectrumData GetSaveData(ulong index)
        {
            XML_DataSet_SpectrumData retValue = new XML_DataSet_SpectrumData()
            {
                Nanometer = this.Readings.Select(dataWavelength => dataWavelength.NM).ToArray(),
                Intesity = this.Readings.Select(dataIntesity => dataIntesity.Intensity).ToArray(),
                IsColorspaceIndex = true,
                Index = index,
                IlluminantType = this.MeasurementIlluminant.IlluminantType
            };

            return retValue;
        }

        /// <summary>
        /// Zeroes X, Y and Z on the reading objects in place. ChartingReads holds copies made
        /// earlier and keeps the old values until SetChartingReads runs again.
        /// </summary>
        public void ClearXYZ()
        {
            foreach (WaveLengthData data in this.Readings)
            {
                data.X = 0.0;
                data.Y = 0.0;
                data.Z = 0.0;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Reading the event into a local first means that a handler removed between the check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
