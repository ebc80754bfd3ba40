/*
 * Provides a series colour that follows a context's "LegendColor" value. The constructor binds a
 * private SolidBrushInfo's Color to that property. GetBrush then returns that same brush for every
 * point and chart style, so a change to LegendColor recolours everything drawn with it. Dispose
 * releases the brush only once.
 */
using CalBinding;
using Cal.CalIO;
using System;

namespace CalMAN_Workflow
{
    public class LegendBoundColor : ISeriesColorBindInfo, IDisposable
    {
        #region Fields
        SolidBrushInfo boundBrush;
        #endregion //Fields

        #region Methods
        public LegendBoundColor(IContextInfo context)
        {
            this.boundBrush = new SolidBrushInfo();
            BindingOperations.SetBinding(this.boundBrush, SolidBrushInfo.ColorProperty, new CalBinding.Binding("LegendColor", context));
        }

        /// <summary>
        /// Ignores both arguments; every caller gets the same bound brush instance, not a copy.
        /// </summary>
        public IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle)
        {
            return this.boundBrush;
        }
        #endregion //Methods

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only the explicit Dispose path releases the brush; on the finalizer path the
                // brush may already be finalised.
                if (disposing)
                {
                    this.boundBrush.Dispose();
                }

                try
                {
                }
                catch { }

                // Set even on the finalizer path, so a later call does nothing.
                disposedValue = true;
            }
        }

        ~LegendBoundColor()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
