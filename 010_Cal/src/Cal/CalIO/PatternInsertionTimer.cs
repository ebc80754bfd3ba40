/*
 * IsExpired turns true once more than Frequency seconds have passed since construction or the last
 * ResetTimer call, so a Frequency of 0 expires as soon as any time passes.
 */
using System;

namespace Cal.CalIO
{
    public class PatternInsertionTimer
    {
        /// <summary>
        /// Frequency is Seconds
        /// </summary>
        private double _Frequency = 0;
        public double Frequency
        {
            get { return _Frequency; }
            set { _Frequency = value; }
        }
         
        private DateTime LastShown = DateTime.Now;

        public bool IsExpired
        {
            get
            {
                TimeSpan tsElapsed = DateTime.Now.Subtract(LastShown);
                return tsElapsed.TotalSeconds > Frequency;
            }
        }

        public void ResetTimer()
        {
            LastShown = DateTime.Now;
        }
    }
}
