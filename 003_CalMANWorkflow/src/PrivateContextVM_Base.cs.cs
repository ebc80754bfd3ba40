/*
 * Base view model that exposes the current workflow's colorspace options and tells listeners when
 * they change. When the app context reports a "CurrentWorkflow" change, it raises
 * MasterOptionsChanged and then a "MasterOptions" property change. The constructor subscribes to
 * the context, and DisposeManaged removes that subscription.
 */
using Cal.CalIO;
using CalBinding;
using System;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public class PrivateContextVM_Base:SimpleDependencyObject
    {
        public event EventHandler MasterOptionsChanged;

        protected readonly CalAppContext appContext;

        public PrivateContextVM_Base(CalAppContext appContext)
        {
            this.appContext = appContext;
            this.appContext.PropertyChanged += appContext_PropertyChanged;
        }

        private void appContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentWorkflow")
            {
                this.OnMasterOptionsChanged();
            }
        }

        /// <summary>
        /// Read on every access rather than stored, so it follows whichever workflow is current.
        /// </summary>
        public OptionsMaster MasterOptions { get { return appContext.CurrentWorkflow.ColorspaceOptions; } }

        private void OnMasterOptionsChanged()
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot cause a null invocation.
            EventHandler handler = MasterOptionsChanged;
            if (handler != null)
            { 
                handler(this,new EventArgs());
            }
            OnPropertyChanged("MasterOptions");
        }

        protected override void DisposeManaged()
        {
            this.appContext.PropertyChanged -= appContext_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
