using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// This is the base for properties whose data source can follow one or more selected contexts.
    /// </summary>
    public abstract class DataSourcePropertyBase : PropertiesControlVM
    {
        /// <summary>
        /// Whether or not multiple contexts are currently enabled
        /// </summary>
        public abstract bool MultiModeEnabled { get; set; }

        /// <summary>
        /// Get or set the current context
        /// </summary>
        public abstract IContextInfo CurrentContext { get; set; }

        /// <summary>
        /// Get the contexts that have been selected for this data source
        /// </summary>
        public abstract ReadOnlyObservableCollection<IContextInfo> SelectedContexts { get;protected set; }

        /// <summary>
        /// Prompts the user to reselect a new context
        /// </summary>
        public abstract void PromptNewContext();

        /// <summary>
        /// If this property is set, the datasource is set to the current context at the location of the path
        /// </summary>
        public abstract string PathString { get; set; }
    }
}
