/*
 * Abstract view-model base tied to the application's CalAppContext. The constructor rejects a null
 * context and binds the CurrentIOContext dependency property to the context's CurrentIOContext
 * property, so the view model's value follows the application's current IO context without manual
 * notification.
 */
using System;

using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    public abstract class UI_ViewModelBase : SimpleDependencyObject
    {
        #region Public Properties

        public CalAppContext MainAppContext { get; private set; }

        #endregion

        public UI_ViewModelBase(CalAppContext appContext)
        {
            if (appContext == null)
            {
                throw new ArgumentNullException("theChildContext");
            }

            MainAppContext = appContext;
            BindingOperations.SetBinding(this, CurrentIOCOntextProperty, new Binding("CurrentIOContext") { Source = MainAppContext });
        }

        #region IHardwareConsumer & CurrentIOContext

        /// <summary>
        /// Registered under the name "CurrentIOContext", matching the property wrapper below.
        /// </summary>
        public static readonly SimpleDependencyProperty CurrentIOCOntextProperty = SimpleDependencyProperty.Register("CurrentIOContext",
           typeof(IContextInfo), typeof(UI_ViewModelBase), null, null, null);

        public virtual IContextInfo CurrentIOContext
        {
            get { return (IContextInfo)GetValue(CurrentIOCOntextProperty); }
            set { SetValue(CurrentIOCOntextProperty, value); }
        }


        #endregion


    }
}
