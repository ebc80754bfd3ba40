namespace CalMAN_Workflow
{
    /// <summary>
    /// The settings edited in the LUT retarget window.
    /// </summary>
    public class RetargetLUTSettings
    {
    }
}
