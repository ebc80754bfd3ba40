using System;
using System.ComponentModel;
using System.Windows.Forms;
using CalAppPlatform;
using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Shared base for if and else clauses: holds the action string, optional button visuals, and
    /// their save and restore.
    /// </summary>
    public abstract class IfAcationClauseBase : SimpleDependencyObject, INotifyPropertyChanged, IDisposable
    {
        protected readonly  ChildWindowBaseVM ChildContext;
        private const string IfAction_Key = "IfAction.Action";

        public abstract bool EvaluateLogic();

        public ButtonVisualsDescription ButtonDescription { get; private set; }

        /// <summary>
        /// ButtonDescription stays null when buildVisuals is false, so every use of it checks for
        /// null.
        /// </summary>
        public IfAcationClauseBase(ChildWindowBaseVM childContext, bool buildVisuals)
        {
            ChildContext = childContext;
            if (buildVisuals)
            {
                ButtonDescription = new ButtonVisualsDescription ( childContext );
            } // end if
        } // end constructor

        public virtual ChildWindowSavedProperty GetSavedPropertyNode(string key)
        {
             ChildWindowSavedProperty ifActionProperties = new ChildWindowSavedProperty (key, "" );
            // The action string is saved under a fixed key next to the button nodes, in the same
            // nested list.
            ifActionProperties.NestedProperties.Add( new ChildWindowSavedProperty ( IfAction_Key, this.ActionString ) );
            
            // Now save the rest of the wells.
            // Save button locations.
            ChildWindowSaved wellSave = new ChildWindowSaved();
            // Save the button locations.
            if (this.ButtonDescription != null)
            {
                this.ButtonDescription.SaveData(wellSave);
            } // end if
            // Button properties are flattened into this node rather than nested, so their keys
            // share a level with IfAction_Key.
            foreach(ChildWindowSavedProperty temp in wellSave.Properties )
            {
                ifActionProperties.NestedProperties.Add ( temp );
            }
            return ifActionProperties;
        } // end "GetSavedPropertyNode"

        /// <summary>
        /// This function takes the saveData that is stored inside a ChildWindowSaveProperty node then
        /// restores the data by taking apart the different parts of the node.
        /// </summary>
        /// <param name="saveData">The data to be restored.</param>
        public virtual void RestoreData(ChildWindowSavedProperty saveData)
        {
            // First restore the action string
            ChildWindowSavedProperty ifAction;
            // Without the action key nothing is restored, including button visuals.
            if (saveData.NestedProperties.TryFindNode(IfAction_Key, out ifAction))
            {
                this.ActionString = ifAction.Value;
                ChildWindowSaved buttonSameData = new ChildWindowSaved ();
                // The whole nested list, action node included, is handed to the button restore,
                // which picks out its own keys.
                buttonSameData.Properties = saveData.NestedProperties;
                if (this.ButtonDescription != null)
                {
                    this.ButtonDescription.RestoreData(buttonSameData);
                } // end if
            } // end if
        } // end "RestoreData"

        #region String property

        // String used to identify the action string that will be preformed.
        private string _ActionString;

        public string ActionString
        {
            get
            {
                return _ActionString;
            }
            set
            {
                // Only a real change raises ActionString, which in turn makes the owner re-run its
                // logic.
                if (value != _ActionString)
                {
                    _ActionString = value;
                    OnPropertyChanged ( "ActionString" );
                }
            }
        } // end property "ActionString"

        #endregion // String Property

        #region Public Functions
        /// <summary>
        /// Edit ActionString using the Action Creator dialog
        /// </summary>
        public void PromptEditAction()
        {
            IActionCreator actCreate = UI_Provider.NewActionCreator ( ChildContext.TheAppContext,ActionString );
            // Cancelling leaves the action string unchanged.
            if ( actCreate.ShowDialog () == DialogResult.OK )
            {
                this.ActionString = actCreate.ActionStringText;
            } // end if
        } // end "PromptEditAction"

        #endregion


        #region IDisposable Members

        protected override void DisposeManaged ()
        {
            if ( ButtonDescription != null )
            {
                this.ButtonDescription.Dispose ();
            } // end if
            base.DisposeManaged ();
        } // end method "DisposeManaged" 

        #endregion // IDisposable Members

    } // end class "IfAcationClauseBase
} // end namespace "CalMAN_Workflow"
