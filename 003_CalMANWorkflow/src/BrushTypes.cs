/*
 * Lists the brush kinds that IBrushInfo reports: solid or gradient.
 */
namespace CalMAN_Workflow
{
    public enum BrushTypes
    {
        Solid,
        Gradient,
 
    }
}
