using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The actions of a button or workflow element: a fixed action run first, the action the
    /// if/else-if/else logic picks, and a fixed action run last. Each is an action string of
    /// "AGENT.Command(params)" actions split by ';'.
    /// </summary>
    public abstract class ActionLogicBaseProperty : PropertiesControlVM
    {
        public const string PRE_ACTION_KEY = "PRE_ACTION";
        public const string LOGIC_ACTION_KEY = "LOGIC_ACTION";
        public const string POST_ACTION_KEY = "POST_ACTION";

        public abstract string ActionTypeName { get; }

        public If_IfElse_Else_ActionLogic ActionLogic { get; private set; }

        /// <summary>
        /// The button's look when no logic clause gives one; null for workflow elements.
        /// </summary>
        public ButtonVisualsDescription StaticButtonDescription { get; private set; }

        public ActionLogicBaseProperty(ChildWindowBaseVM childContext, bool includeButtonVisuals)
        {
            DisplayName = ActionTypeName;
            ActionLogic = new If_IfElse_Else_ActionLogic(childContext, includeButtonVisuals);
            ActionLogic.PropertyChanged += ActionLogic_PropertyChanged;
            if (includeButtonVisuals)
            {
                StaticButtonDescription = new ButtonVisualsDescription(childContext);
            }
        }

        /// <summary>
        /// Prefixes the saved keys, so two action properties can share one element's properties.
        /// </summary>
        protected virtual string KeyPrefix { get { return ""; } }

        void ActionLogic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveActionString")
            {
                OnPropertyChanged("LogicActionString");
            }
        }

        private string _PreLogicAction;
        public virtual string PreLogicAction
        {
            get { return _PreLogicAction; }
            set
            {
                if (_PreLogicAction != value)
                {
                    _PreLogicAction = value;
                    OnPropertyChanged("PreLogicAction");
                }
            }
        }

        public string LogicActionString
        {
            get { return ActionLogic.ActiveActionString; }
        }

        private string _PostLogicAction;
        public string PostLogicAction
        {
            get { return _PostLogicAction; }
            set
            {
                if (_PostLogicAction != value)
                {
                    _PostLogicAction = value;
                    OnPropertyChanged("PostLogicAction");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            ChildWindowSavedProperty node;
            if (restoreData.Properties.TryFindNode(KeyPrefix + PRE_ACTION_KEY, out node))
            {
                PreLogicAction = node.Value;
            }
            if (restoreData.Properties.TryFindNode(KeyPrefix + LOGIC_ACTION_KEY, out node))
            {
                ActionLogic.RestoreData(node);
            }
            if (restoreData.Properties.TryFindNode(KeyPrefix + POST_ACTION_KEY, out node))
            {
                PostLogicAction = node.Value;
            }
            if (StaticButtonDescription != null)
            {
                StaticButtonDescription.RestoreData(restoreData);
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.AddNode(KeyPrefix + PRE_ACTION_KEY, PreLogicAction);
            saveData.Properties.Add(ActionLogic.CreateSavedPropertyNode(KeyPrefix + LOGIC_ACTION_KEY));
            saveData.Properties.AddNode(KeyPrefix + POST_ACTION_KEY, PostLogicAction);
            if (StaticButtonDescription != null)
            {
                StaticButtonDescription.SaveData(saveData);
            }
        }

        protected override void DisposeManaged()
        {
            ActionLogic.PropertyChanged -= ActionLogic_PropertyChanged;
            ActionLogic.Dispose();
            if (StaticButtonDescription != null)
            {
                StaticButtonDescription.Dispose();
            }
            base.DisposeManaged();
        }
    }

    /// <summary>
    /// The actions a layout, category or workflow runs when it is entered.
    /// </summary>
    public class PreActionProperty : ActionLogicBaseProperty
    {
        public PreActionProperty(CalAppContext mainAppContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent)
            : base(new ChildWindowBaseVM(mainAppContext, parentWorkflow, containingComponent), false)
        {
        }

        public override string ActionTypeName
        {
            get { return CalAppPlatform.Localizer.LOC("ENTER_ACTIONS"); }
        }
    }

    /// <summary>
    /// The actions a layout, category or workflow runs when it is left.
    /// </summary>
    public class PostActionProperty : ActionLogicBaseProperty
    {
        public PostActionProperty(CalAppContext mainAppContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent)
            : base(new ChildWindowBaseVM(mainAppContext, parentWorkflow, containingComponent), false)
        {
        }

        public override string ActionTypeName
        {
            get { return CalAppPlatform.Localizer.LOC("EXIT_ACTIONS"); }
        }

        protected override string KeyPrefix { get { return "EXIT_"; } }
    }
}
