using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// An if or else-if clause: its action runs when its statement is true.
    /// </summary>
    public class IfActionClause : IfAcationClauseBase
    {
        private const string STATEMENT_KEY = "IfAction.Statement";

        public IfActionClause(ChildWindowBaseVM childContext, bool buildVisuals)
            : base(childContext, buildVisuals)
        {
            Statement = new PassFailDataFieldEvaluator(childContext.TheAppContext, childContext.ParentWorkflow, childContext.ContainingComponent, null);
        }

        private ILogicComponent _Statement;
        public ILogicComponent Statement
        {
            get { return _Statement; }
            set
            {
                if (_Statement != value)
                {
                    ILogicComponent old = _Statement;
                    _Statement = value;
                    if (old != null)
                    {
                        old.PropertyChanged -= Statement_PropertyChanged;
                        old.Dispose();
                    }
                    if (_Statement != null)
                    {
                        _Statement.PropertyChanged += Statement_PropertyChanged;
                    }
                    OnPropertyChanged("Statement");
                    OnPropertyChanged("IsTrue");
                }
            }
        }

        void Statement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsTrue")
            {
                OnPropertyChanged("IsTrue");
            }
        }

        public bool IsTrue { get { return Statement != null && Statement.IsTrue; } }

        public override bool EvaluateLogic()
        {
            if (Statement == null)
            {
                return false;
            }
            Statement.ReEval();
            return Statement.IsTrue;
        }

        public override ChildWindowSavedProperty GetSavedPropertyNode(string key)
        {
            ChildWindowSavedProperty node = base.GetSavedPropertyNode(key);
            ChildWindowSavedProperty statementNode = new ChildWindowSavedProperty(STATEMENT_KEY, "");
            statementNode.NestedProperties.Add(Statement.GetSavedPropertyNode());
            node.NestedProperties.Add(statementNode);
            return node;
        }

        public override void RestoreData(ChildWindowSavedProperty saveData)
        {
            base.RestoreData(saveData);
            ChildWindowSavedProperty statementNode;
            if (saveData.NestedProperties.TryFindNode(STATEMENT_KEY, out statementNode) && statementNode.NestedProperties.Count > 0)
            {
                Statement = LogicHelper.BuildLogicComponent(statementNode.NestedProperties[0], ChildContext);
            }
        }

        protected override void DisposeManaged()
        {
            Statement = null;
            base.DisposeManaged();
        }
    }

    /// <summary>
    /// The else clause: its action runs when no other clause is true.
    /// </summary>
    public class ElseActionClause : IfAcationClauseBase
    {
        public ElseActionClause(ChildWindowBaseVM childContext, bool buildVisuals)
            : base(childContext, buildVisuals)
        {
        }

        public override bool EvaluateLogic()
        {
            return true;
        }
    }
}
