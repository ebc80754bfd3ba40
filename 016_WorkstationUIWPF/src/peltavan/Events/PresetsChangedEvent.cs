/*
 * Message carrying the new preset sequence. The reference is stored as given, so a lazy sequence
 * is enumerated again on each read of NewPresets.
 */
using System.Collections.Generic;
using WorkstationUI_WPF.peltavan.Models;
using hpdca.ux.Common;


namespace WorkstationUI_WPF.peltavan.Events
{
    public class PresetsChangedEvent : IMessage
    {
        public PresetsChangedEvent(IEnumerable<IColorSpacePreset> presets)
        {
            // No null check: a null argument yields a null NewPresets.
            newPresets = presets;
        }

        //--------------------------------------------
        #region Public Properties

        public IEnumerable<IColorSpacePreset> NewPresets => newPresets;

        #endregion

        //--------------------------------------------
        #region Private Fields

        private readonly IEnumerable<IColorSpacePreset> newPresets;

        #endregion
    }
}
