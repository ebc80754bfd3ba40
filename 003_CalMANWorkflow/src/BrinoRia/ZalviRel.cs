/*
 * Declares an empty class with a public parameterless constructor.
 */
using CalMAN_Workflow.BrinoRia;

namespace CalMAN_Workflow.BrinoRia
{
    public class ZalviRel
    {
        public ZalviRel()
        {
        }
    }
}
