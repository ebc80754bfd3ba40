/*
 * Pairs a CalContext with its location in a workflow, looked up once at construction. It also
 * defines WorkflowStatusSplashArg, which carries a splash sender, an argument and a restore type.
 */
using System;

using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class ContextWithLocation
    {
        public CalContext Context
        {
            get;
            private set;
        }

        public WorkflowContextIndex Index
        {
            get;
            private set;
        }

        public ContextWithLocation(CalContext context, Workflow parentWorkflow)
        {
            Context = context;

            WorkflowContextIndex indexOut;
            // If the context isn't found, Index keeps its default value. A null parentWorkflow
            // throws here.
            if (parentWorkflow.TryFindIndex(context, out indexOut))
            {
                Index = indexOut;
            }
        }
    }

    public class WorkflowStatusSplashArg
    {
        public IWorkflowStatusSplash sender;
        public object arg;
        public WorkflowSaveRestoreTypes restoreType;
    }
}
