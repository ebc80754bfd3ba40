/*
 * Base view-model for a property that holds one pass/fail logic statement, persisted as a single
 * nested node under a key the subclass supplies. The constructor first builds a default evaluator
 * and then lets RestoreData replace it with a statement rebuilt from saved data. The Statement
 * setter disposes whichever statement it replaces, and the editor dialog swaps in a new statement
 * only on confirmation.
 */
using Cal.CalIO;
using System.Collections.Generic;

namespace CalMAN_Workflow
{
    public abstract class BoolLogicProperty : PropertiesControlVM
    {
        protected abstract string GetPropSaveKey();
        protected abstract string GetDefaultTitle();

        /// <summary>
        /// Read once in the constructor, so save and restore always use the same key.
        /// </summary>
        readonly string PassFailStatement_Key;

        protected ChildWindowBaseVM parentContext = null;


        public string PropertyTitle
        {
            get;
            protected set;
        }

        /// <summary>
        /// GetPropSaveKey and GetDefaultTitle run here, before any derived constructor body, so
        /// their overrides must not rely on fields the subclass sets in its own constructor.
        /// </summary>
        public BoolLogicProperty(ChildWindowBaseVM parentContext
            , ChildWindowSaved restoreData
            )
        {
            PassFailStatement_Key = GetPropSaveKey();

            this.PropertyTitle = GetDefaultTitle();

            this.parentContext = parentContext;

            // A fresh evaluator is always created first; if RestoreData finds a saved statement,
            // the setter disposes this one.
            Statement = new PassFailDataFieldEvaluator(parentContext.TheAppContext, parentContext.ParentWorkflow, parentContext.ContainingComponent, restoreData);
            this.RestoreData(restoreData);
        }

        #region PropertiesControlVM Overides
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
                return;
            // Statement
            ChildWindowSavedProperty propStatement;
            // Only the first nested node is used; a key with no children leaves the current
            // statement in place.
            if (restoreData.Properties.TryFindNode( PassFailStatement_Key, out propStatement)
                && propStatement.NestedProperties.Count > 0
                )
            {
                Statement = LogicHelper.BuildLogicComponent(propStatement.NestedProperties[0], this.parentContext);
                // Re-evaluates right after rebuilding, so the restored statement has a current
                // result before anyone reads it.
                Statement.ReEval();
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            // Mirrors RestoreData: one node under the key with an empty value, holding the
            // statement's node as its only child.
            saveData.Properties.Add( new ChildWindowSavedProperty(PassFailStatement_Key, "") { NestedProperties = new List<ChildWindowSavedProperty>() { Statement.GetSavedPropertyNode() } } );
        }
        #endregion PropertiesControlVM Overides

        #region Members
        private ILogicComponent _Statement;
        public ILogicComponent Statement
        {
            get
            {
                return _Statement;
            }
            set
            {
                if (_Statement != value)
                {
                    var old = _Statement;
                    _Statement = value;
                    // The old statement is disposed only after the new one is stored, so the
                    // property never exposes a disposed object.
                    if (old != null)
                        old.Dispose();

                    OnPropertyChanged("Statement");
                }
            }
        }
        #endregion Members

        #region Methods
        public void OpenStatementEditor()
        {
            using (var editor = UI_Provider.NewPassFailStetementEditor(Statement, parentContext))
            {
                // Cancel, or OK with a null result, keeps the current statement; the editor itself
                // is disposed either way by the using block.
                if ( editor.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var newStatement = editor.RetrieveFinalStatement();
                    
                    if (newStatement != null)
                    {
                        this.Statement = newStatement;
                    }
                }
            }
        }
        #endregion Methods

        protected override void DisposeManaged()
        {
            if (_Statement != null)
                _Statement.Dispose();
            _Statement = null;
            // The parent context is dropped so this object no longer holds a reference to it after
            // disposal.
            parentContext = null;
            base.DisposeManaged();
        }
    }
}
