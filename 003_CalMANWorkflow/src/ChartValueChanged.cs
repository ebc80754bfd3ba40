/*
 * Declares the handler signature for chart value changes, taking a sender and
 * ChartValueChangedEventArgs.
 */
namespace CalMAN_Workflow
{
    public delegate void ChartValueChanged(object sender, ChartValueChangedEventArgs e);
}
