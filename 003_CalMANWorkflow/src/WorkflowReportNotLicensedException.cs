/*
 * Serializable exception with no data of its own beyond the base Exception, created only through a
 * parameterless constructor.
 */
using System;

namespace CalMAN_Workflow
{
    [Serializable()]
    public class WorkflowReportNotLicensedException : Exception
    {
        public WorkflowReportNotLicensedException()
            : base()
        {

        }
    }
}
