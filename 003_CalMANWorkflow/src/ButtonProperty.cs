/*
 * Button action property whose tooltip tracks the action text until the two differ. Restoring
 * reads the saved action before the base class restores the rest.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class ButtonProperty : ActionLogicBaseProperty
    {
		public static readonly string ACTION_KEY = "ACTION_BUTTON";

		public ButtonProperty(ChildWindowBaseVM childContext) : base(childContext, true)
		{
		}

		public override string ActionTypeName
		{
			get { return CalAppPlatform.Localizer.LOC("ACTION_BUTTON"); }
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			if (restoreData != null)
			{
				ChildWindowSavedProperty actionProp;
				if (restoreData.Properties.TryFindNode(ACTION_KEY, out actionProp))
				{
					// Goes through the overridden setter, so a tooltip that still matches the old
					// action follows the restored one.
					PreLogicAction = actionProp.Value;
				}
				// Runs only when restoreData is not null; a null argument skips the base restore
				// as well.
				base.RestoreData(restoreData);
			}
		}

		public override string PreLogicAction
		{
			get
			{
				return base.PreLogicAction;
			}
			set
			{
				if (base.PreLogicAction != value)
				{
					// The tooltip follows the action only while it still equals the previous
					// action. For example, with action "A" and tooltip "A", setting "B" changes
					// both, but a tooltip edited to "Help" stays "Help".
					if (ButtonToolTip == base.PreLogicAction)
					{
						ButtonToolTip = value;
					}
					base.PreLogicAction = value;
				}
			}
		}

		string _ButtonToolTip;
		public string ButtonToolTip
		{
			get
			{
				return _ButtonToolTip;
			}
			set 
			{
				if (_ButtonToolTip != value)
				{
					_ButtonToolTip = value;
					OnPropertyChanged("ButtonToolTip");
				}
			}
		}

    }
}
