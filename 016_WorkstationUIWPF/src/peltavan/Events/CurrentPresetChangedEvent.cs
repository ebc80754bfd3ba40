/*
 * Message announcing a change of current preset, holding the sender, the new preset and an
 * optional fallback id.
 */
using WorkstationUI_WPF.peltavan.Models;
using hpdca.ux.Common;

namespace WorkstationUI_WPF.peltavan.Events
{
    public class CurrentPresetChangedEvent : IMessage
    {
        public CurrentPresetChangedEvent(object source, IColorSpacePreset newPreset, int presetId = -1)
        {
            this.source = source;
            this.newPreset = newPreset;
            this.presetId = presetId;
        }

        //--------------------------------------------
        #region Public Properties

        public object Source => source;
        public IColorSpacePreset NewPreset => newPreset;
        /// <summary>
        /// Prefers the preset's own Id; with a null preset it falls back to presetId, e.g. null and
        /// 5 give 5, and the default gives -1.
        /// </summary>
        public int NewPresetId => newPreset?.Id ?? presetId;

        #endregion

        //--------------------------------------------
        #region Private Fields

        private readonly object source;
        private readonly IColorSpacePreset newPreset;
        private readonly int presetId;

        #endregion
    }
}
