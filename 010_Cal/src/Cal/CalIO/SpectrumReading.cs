/*
 * Holds one spectral sample: a wavelength in nanometers and an intensity. Each setter raises
 * PropertyChanged with that property's name, so bound views see updates.
 */
using System;
using System.ComponentModel;

namespace Cal.CalIO
{
    public class SpectrumReading : IMeasurePoint, INotifyPropertyChanged
    {
        private double _Nanometer;
        public double Nanometer { get { return _Nanometer; } set { _Nanometer = value; NotifyPropertyChanged("Nanometer"); } }

        private double _Intensity;
        public double Intensity { get { return _Intensity; } set { _Intensity = value; NotifyPropertyChanged("Intensity"); } }
        

        public SpectrumReading(double nanometer, double intensity)
        {
            this.Nanometer = nanometer;
            this.Intensity = intensity;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null, so the assignments in the constructor raise
            // nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

}
