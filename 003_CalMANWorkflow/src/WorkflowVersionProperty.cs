/*
 * Keeps a reference to the workflow given at construction and stores nothing itself, so saving and
 * restoring return at once.
 */
namespace CalMAN_Workflow
{
	public class WorkflowVersionProperty : PropertiesControlVM
	{
		public WorkflowBase WorkflowBase { get; private set; }

		public WorkflowVersionProperty(WorkflowBase workflow)
		{
			this.WorkflowBase = workflow;
		}

		public override void RestoreData(ChildWindowSaved restoreData)
		{
			return;
		}
		public override void SaveData(ChildWindowSaved saveData)
		{
			return;
		}
	}
}
