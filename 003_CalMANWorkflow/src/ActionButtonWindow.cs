/*
 * Turns a child window into a clickable button that runs up to three configured action strings, in
 * the order pre, main logic, post, against the window's calibration context. The constructor
 * creates the button properties, an auto-stop checkbox and an enable condition, restores each one
 * from saved data and registers it with the base property list. A change to any of the three
 * action strings recomputes HasAction, and a change to the pre action can also swap in a matching
 * default image. A click in design mode only selects the window, unless the caller overrides
 * design mode.
 */
using Cal.CalIO;
using CalAppPlatform;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public class ActionButtonWindow : ChildWindow
    {
        //On/Off Controls
        public CheckBoxProperty AutoStopProp = new CheckBoxProperty(CheckBoxTypes.AUTOSTOP_IO, true);

        //VMs
        public ButtonProperty ButtonProps { get; private set; }
        /// <summary>
        /// Its Statement.IsTrue drives the tooltip's standard-tooltip setting through the binding
        /// made in the constructor.
        /// </summary>
        public GenericBoolLogicProperty EnableLogic { get; private set; }

        public ActionButtonWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(childContext, ChildWindowTypes.ACTIONBUTTON, parent, restoreData, new ChartSubType[1], new RunType[] { RunType.WF_7 })
        {
            ButtonProps = new ButtonProperty(childContext);
            // The handler is attached before RestoreData, so action strings set during restore go
            // through the same image and HasAction logic.
            ButtonProps.PropertyChanged += ButtonProps_PropertyChanged;
            ButtonProps.RestoreData(restoreData);

            AutoStopProp.RestoreData(restoreData);
            CheckBoxProps.CheckBoxes.Add(AutoStopProp);

            EnableLogic = new GenericBoolLogicProperty(childContext, restoreData, Localizer.LOC("ENABLED_CONDITION"));

            ToolTipProps.ShowDisabledToolTip = true;
            // The tooltip's UseStandardToolTip follows whether the enable condition currently
            // evaluates true.
            ToolTipProps.SetBinding(ToolTipProperty.UseStandardToolTipProperty, new CalBinding.Binding("Statement.IsTrue") { Source = EnableLogic });

            _Properties.Add(ButtonProps);
            _Properties.Add(EnableLogic);

            TransparentBackground.IsRequested = true;//Transparent background so we can see nice buttons

            // Change events fire only on differences, so HasAction is computed once here to
            // reflect the restored strings.
            SetActionState();
        }

        private void ButtonProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PreLogicAction")
            {
                //If still the default action, then display the object default action image/
                if (childWindowContext.ParentWorkflow != null && ButtonProps.StaticButtonDescription.WF_Image == childWindowContext.ParentWorkflow.NamedImages.BUTTON_DEFAULT)
                {
                    ButtonProps.StaticButtonDescription.WF_Image = AppActions.GetDefaultImagePath(ButtonProps.PreLogicAction, childWindowContext.ParentWorkflow);
                }
            }

            if (e.PropertyName == "PreLogicAction" || e.PropertyName == "LogicActionString" || e.PropertyName == "PostLogicAction")
            {
                SetActionState();
            }
        }

        private void SetActionState()
        {
            // True when at least one of the three strings is non-empty; for example, only
            // PostLogicAction set still counts as having an action.
            HasAction = (!string.IsNullOrEmpty(ButtonProps.PreLogicAction) || !string.IsNullOrEmpty(ButtonProps.PostLogicAction) || !string.IsNullOrEmpty(ButtonProps.LogicActionString));
        }

        private bool _HasAction = false;
        public bool HasAction
        {
            get { return _HasAction; }
            protected set
            {
                // Notifies only on a real change, so repeated recomputation does not spam
                // listeners.
                if (value != _HasAction)
                {
                    _HasAction = value;
                    OnPropertyChanged("HasAction");
                }
            }
        }

        public void ActionButton_Click(bool overrideDesignMode )
        {//Perform each action

            // Actions run only outside design mode or when overridden; in design mode the else
            // branch makes this window the app's active element instead.
            if (!IsInDesignMode || overrideDesignMode)
            {
                // A context that is not a CalContext makes the click do nothing, and InAction is
                // not set.
                if (childWindowContext.ChildCalContext is CalContext)
                {
                    if (this.AutoStopProp.EffectiveCheck)
                    {
                        IOManager.Instance.Cancel(childWindowContext.ChildCalContext as CalContext);
                    }

                    // Set before the actions run, so anything bound to InAction sees the button as
                    // busy.
                    this.InAction = true;

                    if ( !string.IsNullOrWhiteSpace(ButtonProps.PreLogicAction) || !string.IsNullOrWhiteSpace(ButtonProps.LogicActionString) || !string.IsNullOrWhiteSpace(ButtonProps.PostLogicAction) )
                    {
                        // One container is passed to all three calls, so the pre, main and post
                        // actions share it.
                        AppActionContainer container = new AppActionContainer();
                        AppActions.PerfomButtonAction(ButtonProps.PreLogicAction, container, childWindowContext.TheAppContext, childWindowContext.ChildCalContext as CalContext, this);

                        AppActions.PerfomButtonAction(ButtonProps.LogicActionString, container, childWindowContext.TheAppContext, childWindowContext.ChildCalContext as CalContext, this);

                        AppActions.PerfomButtonAction(ButtonProps.PostLogicAction, container, childWindowContext.TheAppContext, childWindowContext.ChildCalContext as CalContext, this);
                    }
                }
            }
            else
            {
                childWindowContext.TheAppContext.ActiveElement = this;
            }
        }

        //The MVVM command needs a Parameter to act on.  InAction is the sole parameter.
        private bool _InAction = false;
        public bool InAction
        {
            get { return _InAction; }
            set
            {
                if (value != _InAction)
                {
                    _InAction = value;
                    OnPropertyChanged("InAction");
                }
            }
        }

        /// <summary>
        /// The base restores first, then the button, auto-stop and enable-condition properties
        /// reload from the same record.
        /// </summary>
        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
            ButtonProps.RestoreData(restoreData);
            AutoStopProp.RestoreData(restoreData);
            EnableLogic.RestoreData(restoreData);
        }

        protected override void DisposeManaged()
        {
            // The base is disposed first, then the three properties this window created.
            base.DisposeManaged();
            AutoStopProp.Dispose();
            ButtonProps.Dispose();
            EnableLogic.Dispose();
        }
    }
}
