using System;
using System.Collections.Generic;

namespace Cal.CalIO
{
    /// <summary>
    /// A meter read that returned a spectrum: intensity per wavelength under an illuminant.
    /// </summary>
    public class SpectrumReadResult : ReadResult, ISpectrumDataSource
    {
        public SpectrumReadResult(Illuminant measurementIlluminant, DateTime readTime)
        {
            MeasurementIlluminant = measurementIlluminant;
            ReadTime = readTime;
        }

        public Illuminant MeasurementIlluminant { get; private set; }
        public List<WaveLengthData> SpectrumData { get; } = new List<WaveLengthData>();
        public DateTime ReadTime { get; private set; }
    }
}
