using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MvvmHelpers;

namespace CalMAN_Workflow
{
    /// <summary>
    /// This is class is used by the IfAction, IfElseAction and ElseAction (which are all just Wrappers for formatting). It
    /// contains the logic required to know which action to preform. This class has been moved into Workflow and is generic
    /// so that it can be used by any API.
    /// </summary>
    public class If_IfElse_Else_ActionLogic : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// These keys name the saved nodes; changing them breaks restoring data saved earlier.
        /// Else-if keys get a zero-based index appended.
        /// </summary>
        private const string IF_CLAUSE_KEY = "IF_CLAUSE_KEY";
        private const string IF_ELSE_CLAUSE_KEY = "IF_ELSE_CLAUSE_KEY_";
        private const string ELSE_CLAUSE_KEY = "ELSE_KEY";

        public IfActionClause IfClause { get; private set; }

        public ObservableRangeCollection<IfActionClause> ElseIfClauses { get; private set; }

        public ElseActionClause ElseClause { get; private set; }

        private ChildWindowBaseVM ChildContext;
        private readonly bool IncludeButtonVisuals;

        /// <summary>
        /// Every clause subscribes to Statement_PropertyChanged so the active result follows edits;
        /// clauses added later must subscribe too.
        /// </summary>
        public If_IfElse_Else_ActionLogic(ChildWindowBaseVM childContext, bool includeButtonVisuals)
        {
            IncludeButtonVisuals = includeButtonVisuals;
            ChildContext = childContext;
            IfClause = new IfActionClause ( childContext, IncludeButtonVisuals );
            IfClause.PropertyChanged += Statement_PropertyChanged;

            // Start of with no If/Else clauses
            ElseIfClauses = new ObservableRangeCollection<IfActionClause>();
            ElseClause = new ElseActionClause ( childContext, IncludeButtonVisuals );
            ElseClause.PropertyChanged += Statement_PropertyChanged;
        }

        // If one of these change, we need to reevaluate the logic.
        void Statement_PropertyChanged ( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            // Only truth or action changes can alter the chosen result, so other property changes
            // skip the re-evaluation.
            if (e.PropertyName == "IsTrue" || e.PropertyName == "ActionString")
                CheckLogic();
        }

        /// <summary>
        /// Adds a new If properties/action string to this class.
        /// </summary>
        public void AddElseIfClause()
        {
            IfActionClause clause = new IfActionClause ( ChildContext, IncludeButtonVisuals );
            clause.PropertyChanged += Statement_PropertyChanged;
            ElseIfClauses.Add ( clause );
        }

        /// <summary>
        /// Removes an If properties/action string from this class.
        /// </summary>
        /// <param name="action">The action whose properties/action string you wish to remove.</param>
        public void RemoveElseIfClause( IfActionClause action)
        {
            // Unknown clauses are ignored; a removed clause is unsubscribed and disposed, so it
            // must not be reused.
            if (ElseIfClauses.Contains(action))
            {
                action.PropertyChanged -= Statement_PropertyChanged;
                action.Dispose();
                ElseIfClauses.Remove(action);
            } // end if
        } // end "RemoveElseIfClause"

        /// <summary>
        /// This function saves the properties of the current IF_ELSE action into a SavedPropertyNode with the topNodeName.
        /// </summary>
        /// <param name="topNodeName">The word that identifies the top percent node in the saved property node.</param>
        public ChildWindowSavedProperty CreateSavedPropertyNode(string topNodeName)
        {
            // First build out the If and Else-If nodes
            ChildWindowSavedProperty statementNode = new ChildWindowSavedProperty (topNodeName, "");
            statementNode.NestedProperties = new List<ChildWindowSavedProperty> ();
            statementNode.NestedProperties.Add ( CreateNode ( IF_CLAUSE_KEY, IfClause ));

            // Now build the "Else If" Nodes
            int count = 0;
            foreach(var ifAction in ElseIfClauses)
            {
                // Indexes run 0, 1, 2 without gaps; RestoreData stops at the first missing index,
                // so a gap would drop every later clause.
                statementNode.NestedProperties.Add ( CreateNode ( IF_ELSE_CLAUSE_KEY + count, ifAction ) );
                count++;
            } // end foreach

            // The Else Node is usually the end of the string, but save it last just to be safe.
            statementNode.NestedProperties.Add ( CreateNode ( ELSE_CLAUSE_KEY, ElseClause ) );

            // This line may be used later for verification of the properties
            CreateNode ( IF_CLAUSE_KEY, IfClause );

            // Now send back the information to be used later.
            return statementNode;
        } // end "CreateSavedPropertyNode"

        /// <summary>
        /// Takes a ChildWindowSaveProperty that has the saved properties of this class then restores these properties.
        /// </summary>
        /// <param name="saveData"></param>
        public void RestoreData(ChildWindowSavedProperty saveData)
        {
            // First restore the If Clause.
            ChildWindowSavedProperty temp;
            // A missing If node leaves the current If clause unchanged rather than reset.
            if (saveData.NestedProperties.TryFindNode(IF_CLAUSE_KEY, out temp))
            {
                IfClause.RestoreData(temp);
            } // end if

            // Now restore all of the Else if conditions.
            int count = 0;
            // Wipe out current Else-Ifs
            foreach (IfActionClause elseIf in ElseIfClauses.ToArray())
            {
                // ToArray copies first because RemoveElseIfClause changes the collection while it
                // is iterated.
                RemoveElseIfClause (elseIf);
            } // end foreach
            ElseIfClauses.Clear ();

            // Now go through each and every saved Else-If action (this value is variable so keeps searching
            // until it can't find anymore)
            while (saveData.NestedProperties.TryFindNode(IF_ELSE_CLAUSE_KEY + count, out temp))
            {
                var elseIfClause = new IfActionClause ( ChildContext, IncludeButtonVisuals );
                elseIfClause.RestoreData(temp);
                // Subscribing after RestoreData avoids re-evaluating once per restored property;
                // CheckLogic below runs once at the end instead.
                elseIfClause.PropertyChanged += Statement_PropertyChanged;
                ElseIfClauses.Add ( elseIfClause);
                count++;
            } // end while

            // Now load the else data back in.
            if (saveData.NestedProperties.TryFindNode (ELSE_CLAUSE_KEY, out temp))
            {
                ElseClause.RestoreData ( temp );
            } // end if

            // now check the logic
            CheckLogic();
        } // end "RestoreData"

        private static ChildWindowSavedProperty CreateNode(String key, IfAcationClauseBase baseIf)
        {
            return baseIf.GetSavedPropertyNode(key);
        } // end "CreateNode"

        #region INotifyProperty

        // String that holds the most recent results of the logic evaluations.
        private string _ActiveActionString;
        /// <summary>
        /// Raises a change only when the string actually differs, so bindings are not refreshed
        /// needlessly.
        /// </summary>
        public string ActiveActionString
        {
            get
            {
                return _ActiveActionString;
            }
            set
            {
                if (value != _ActiveActionString)
                {
                    _ActiveActionString = value;
                    OnPropertyChanged ( "ActiveActionString" );
                }
            }
        } // end property "ActiveActionString"

        // The most recent results of the logic evaluations.
        private ButtonVisualsDescription _ActiveButtonDescription;
        /// <summary>
        /// Compared by reference, so a different instance with equal content still raises a change.
        /// </summary>
        public ButtonVisualsDescription ActiveButtonDescription
        {
            get
            {
                return _ActiveButtonDescription;
            }
            set
            {
                if (value != _ActiveButtonDescription)
                {
                    _ActiveButtonDescription = value;
                    OnPropertyChanged("ActiveButtonDescription");
                }
            }
        } // end property "ActiveButtonDescription"

        /// <summary>
        /// This function evaluates all the logic to pick the active action string and button description.
        /// </summary>
        private void CheckLogic()
        {
            // First see the If is true and see if that is to be used...
            if (IfClause.EvaluateLogic())
            {
                ActiveActionString = IfClause.ActionString;
                ActiveButtonDescription = IfClause.ButtonDescription;
                return;
            } // end if

            // Next, if there are any else Ifs, see if those are true and see if this is to be used
            foreach (var ifClause in ElseIfClauses)
            {
                if (ifClause.EvaluateLogic())
                {
                    ActiveActionString = ifClause.ActionString;
                    ActiveButtonDescription = ifClause.ButtonDescription;
                    return;
                } // end if
            } // end foreach

            // Finally, the else will always be true, so use it.
            ActiveActionString = this.ElseClause.ActionString;
            ActiveButtonDescription = this.ElseClause.ButtonDescription;
            return;

        } // end "CheckLogic"

        #region INotifyPropertyChanged Members - used for binding to the API menus

        public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			} // end if
		} // end "OnPropertyChanged" 

		#endregion // INotifyPropertyChanged Members - used for binding to the API menus


        #region IDisposable Members

        private bool _disposed = false;

        /// <summary>
        /// Dispose of this object's resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of this object's resources.
        /// </summary>
        /// <param name="disposing">true to dispose of managed resources, false to not</param>
        protected virtual void Dispose(bool disposing)
        {
            // Guarded so a second Dispose does nothing; the finalizer path touches no clauses.
            if (!_disposed)
            {
                if (disposing)
                {
                   // dispose of managed resources
                    IfClause.Dispose();
                    IfClause.PropertyChanged -= Statement_PropertyChanged;
                    foreach(var statement in ElseIfClauses.ToArray())
                    {
                        // RemoveElseIfClause unsubscribes and disposes each else-if; ToArray
                        // avoids changing the list mid-iteration.
                        this.RemoveElseIfClause(statement);
                    } // end foreach

                    ElseClause.Dispose();
                    ElseClause.PropertyChanged -= Statement_PropertyChanged;
                } // end if

                _disposed = true;
            } // end if
        } // end method "Dispose"

        /// <summary>
        /// Destructor method.
        /// </summary>
       ~If_IfElse_Else_ActionLogic()
        {
            Dispose(false);
        } // end destructor method

        #endregion // IDisposable Members

        #endregion // INotifyProperty

    } // end class "If_IfElse_Else_ActionLogic"
} // end namespace "CalMAN_Workflow"
