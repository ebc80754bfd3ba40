/*
 * Implements the activation and naming members of WorkflowComponent and declares the abstract
 * members each concrete component must supply: selection handling, the Active flag, post-restore
 * work, context lookup and clearing of data.
 */
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public partial class WorkflowComponent : IActivate, IRunTypeProvider
    {
        /// <summary>
        /// Activating a component sends a select request marked as original; Deactivate does
        /// nothing in the base class.
        /// </summary>
        public virtual void Activate()
        {
            OnSelectRequested(true);
        }

        public virtual void Deactivate()
        {
        }

        public string ElementName
        {
            get
            {
                return TitleProp.Title;
            }
        }

        /// <summary>
        /// Joins titles with dots from the root down; a root titled "Main" with a child titled
        /// "Step1" gives "Main.Step1".
        /// </summary>
        public string FullName
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.FullName + "." + ElementName;
                }
                else
                {
                    return ElementName;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", this.GetType(), FullName);
        }

        public abstract void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e);

        public abstract bool Active
        {
            get;
        }

        public abstract void DoPostRestoreWork(IWorkflowStatusSplash splash);

        public abstract CalContext GetSelectedContext();

        public abstract void ClearData();
    }
}
