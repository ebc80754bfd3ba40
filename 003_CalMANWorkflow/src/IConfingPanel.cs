/*
 * Describes a configuration panel whose PreferencesPanelModes mode can be read and set.
 */
namespace CalMAN_Workflow
{
    public interface IConfingPanel
    {
        PreferencesPanelModes PanelMode { get; set; }
    }
}
