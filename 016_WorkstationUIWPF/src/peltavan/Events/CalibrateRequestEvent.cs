/*
 * Message that carries the color space preset to calibrate; the preset reference is fixed at
 * construction.
 */
using WorkstationUI_WPF.peltavan.Models;
using hpdca.ux.Common;

namespace WorkstationUI_WPF.peltavan.Events
{
    public class CalibrateRequestEvent : IMessage
    {
        private readonly IColorSpacePreset preset;

        public CalibrateRequestEvent(IColorSpacePreset args)
        {
            preset = args;
        }

        public IColorSpacePreset Preset => preset;
    }
}
