/*
 * Abstract view-model base bound to one ChildWindowBaseVM. It subscribes to that window's
 * PropertyChanged and re-raises a change of ChildCalContext as CurrentIOContext, which reads
 * straight through to the window. Dispose detaches the handler and drops the window reference, so
 * CurrentIOContext must not be read after disposal.
 */
using System;
using System.ComponentModel;

using Cal.CalIO;

namespace CalMAN_Workflow
{
	public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
	{
		protected ChildWindowBaseVM childWindowContext;

		public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelBase(ChildWindowBaseVM appContext ){
            if (appContext == null)
            {
                throw new ArgumentNullException("theChildContext");
            }

            childWindowContext = appContext;
            // This subscription keeps the view model referenced by the window until Dispose
            // removes it.
            childWindowContext.PropertyChanged += childWindowContextPropertyChanged;

        }

        private void childWindowContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            switch (e.PropertyName)
            {
                case "ChildCalContext":
                    OnPropertyChange("CurrentIOContext");
                    break;
                default:
                    break;
            }
        }

        #region IHardwareConsumer & CurrentIOContext
        public virtual IContextInfo CurrentIOContext
        {
            get { return childWindowContext.ChildCalContext; }
        }


        #endregion


        protected void OnPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

		#region IDisposable members

		protected bool disposedValue = false; // To detect redundant calls

		/// <summary>
		/// Runs once: later calls only set disposedValue again. The handler is detached on both the
		/// Dispose and finalizer paths.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (childWindowContext != null)
				{
					childWindowContext.PropertyChanged -= childWindowContextPropertyChanged;
				}
				childWindowContext = null;
			}
			disposedValue = true;
		}

		public void Dispose()
		{
			Dispose(true);
			// The finalizer is suppressed because cleanup has already run.
			GC.SuppressFinalize(this);
		}

		~ViewModelBase()
		{
			Dispose(false);
		}
		#endregion
	}
}
