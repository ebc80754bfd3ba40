/*
 * Specialises the boolean-logic property for visibility, with its own save key and a localised
 * default title.
 */
using CalAppPlatform;

namespace CalMAN_Workflow
{
	public class VisibilityBoolLogicProperty : BoolLogicProperty
	{
		private static readonly string genericKey = "VisibilityStatement_Key";

		/// <summary>
		/// Set only by the constructor that creates its own ChildWindowBaseVM; DisposeManaged then
		/// disposes parentContext before the base cleanup. The other constructor takes a caller's
		/// context, which is not disposed here.
		/// </summary>
		private bool ownsVM = false;

		public VisibilityBoolLogicProperty(ChildWindowBaseVM parentContext, ChildWindowSaved restoreData) : base(parentContext, restoreData)
		{
		}

		public VisibilityBoolLogicProperty(CalAppContext mainAppContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent) : base(new ChildWindowBaseVM(mainAppContext, parentWorkflow, containingComponent), null)
		{
			this.ownsVM = true;
		}

		protected override string GetPropSaveKey()
		{
			return VisibilityBoolLogicProperty.genericKey;
		}

		protected override string GetDefaultTitle()
		{
			return Localizer.LOC("VISIBILITY_LOGIC");
		}

		protected override void DisposeManaged()
		{
			if (this.ownsVM)
			{
				this.parentContext.Dispose();
			}
			base.DisposeManaged();
		}
	}
}
