using hpdca.ux.Common;

namespace WorkstationUI_WPF.peltavan.Events
{
    /// <summary>
    /// Asks the wizard to give the preset with PresetId the name NewName.
    /// </summary>
    public class RenamePresetRequestEvent : IMessage
    {
        public RenamePresetRequestEvent(int presetId, string newName)
        {
            PresetId = presetId;
            NewName = newName;
        }

        public int PresetId { get; private set; }

        public string NewName { get; private set; }
    }
}
