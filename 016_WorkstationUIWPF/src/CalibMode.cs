/*
 * Lists three calibration modes; as plain enum values, Recal is 0, Wizard 1 and Expert 2.
 */
namespace WorkstationUI_WPF
{
    public enum CalibMode
    {
        Recal,
        Wizard,
        Expert
    }
}
