/*
 * Defines hardware actions that each perform one write or update on a display or a dynamic
 * control, through the IIOHardwareAction overrides DoExecute, PreAction and PostAction. DoExecute
 * returns the boolean result of the single underlying call. Actions derived from
 * DisplayHardwareAction hold the target display and use PreAction and PostAction to tell it that
 * IO is starting and ending. The two actions that write through an IDynamicControlObject leave
 * both hooks empty, so they send no such signals. Each action stores its arguments at
 * construction, and its execution uses those stored values.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public abstract class DisplayHardwareAction : IIOHardwareAction
    {
        internal CalDisplay theDisplay { get; set; }

        /// <summary>
        /// The public constructor takes the display from a DisplayHardwareResponse; the internal
        /// one takes the display directly. Both set theDisplay, which the hooks and each subclass's
        /// DoExecute use.
        /// </summary>
        public DisplayHardwareAction(DisplayHardwareResponse display)
        {
            theDisplay = display.Display;
        }

        internal DisplayHardwareAction(CalDisplay display)
        {
            theDisplay = display;
        }

        protected override void PreAction()
        {
            theDisplay.OnDisplayIOStarting();
        }

        protected override void PostAction()
        {
            theDisplay.OnDisplayIOEnding();
        }
    }

    public class DoDisplayUpdateFull : DisplayHardwareAction
    {
        public DisplayHardwareResponse DisplayResposne { get; private set; }

        public DoDisplayUpdateFull(DisplayHardwareResponse display)
            : base(display)
        {
        }

        internal DoDisplayUpdateFull(CalDisplay display)
            : base(display)
        {
        }

        /// <summary>
        /// Passes true to the display's full update and returns its result.
        /// </summary>
        protected override bool DoExecute()
        {
            return theDisplay.DoFullUpdates(true);
        }
    }

    public class DoDisplayUpdateStandard : DisplayHardwareAction
    {
        public DisplayHardwareResponse DisplayResposne { get; private set; }

        public DoDisplayUpdateStandard(DisplayHardwareResponse display)
            : base(display)
        {
        }

        internal DoDisplayUpdateStandard(CalDisplay display)
            : base(display)
        {
        }

        protected override bool DoExecute()
        {
            // Identical to the full-update action except that it calls the display's standard
            // update.
            return theDisplay.DoStandardUpdates();
        }
    }

    /// <summary>
    /// Writes a string under a key through the control object's string setter, passing
    /// immediateUpdate through unchanged.
    /// </summary>
    class SetTextDisplayControl : IIOHardwareAction
    {
        IDynamicControlObject ControlObject;
        bool immediateUpdate;
        string value;
        string _Key;

        public SetTextDisplayControl(IDynamicControlObject controlObject, string key, string value, bool immediateUpdate)
        {
            this.ControlObject = controlObject;
            _Key = key;
            this.value = value;
            this.immediateUpdate = immediateUpdate;
        }

        /// <summary>
        /// This overload uses the display as the control object.
        /// </summary>
        internal SetTextDisplayControl(CalDisplay display, string key, string value, bool immediateUpdate)
        {
            // The display is used through its IDynamicControlObject interface; the as-cast yields
            // null when the display does not implement it.
            this.ControlObject = display as IDynamicControlObject;
            _Key = key;
            this.value = value;
            this.immediateUpdate = immediateUpdate;
        }

        protected override bool DoExecute()
        {
            return ControlObject.SetControlStringValue(_Key, value, immediateUpdate);
        }


        protected override void PreAction()
        {
        }

        protected override void PostAction()
        {
        }
    }


    /// <summary>
    /// Changes one of hue, saturation or brightness for a gamut colour on the display; brightness
    /// maps to the display's luminance setter.
    /// </summary>
    public class SetHSB : DisplayHardwareAction
    {
        double _Value;
        GamutColor _Color;
        HSB _Control;
        bool _UpdateNow;

        public SetHSB(DisplayHardwareResponse display, double value, GamutColor color, HSB control, bool updateNow)
            : base(display)
        {
            _Value = value;
            _Color = color;
            _Control = control;
            _UpdateNow = updateNow;
        }

        internal SetHSB(CalDisplay display, double value, GamutColor color, HSB control, bool updateNow)
            : base(display)
        {
            _Value = value;
            _Color = color;
            _Control = control;
            _UpdateNow = updateNow;
        }

        /// <summary>
        /// An HSB value other than the three handled returns false without calling the display.
        /// </summary>
        protected override bool DoExecute()
        {
            switch (_Control)
            {
                case HSB.Hue:
                    return theDisplay.SetGamutHue(_Color, _Value, _UpdateNow);
                case HSB.Saturation:
                    return theDisplay.SetGamutSaturation(_Color, _Value, _UpdateNow);
                case HSB.Brightness:
                    return theDisplay.SetGamutLuminance(_Color, _Value, _UpdateNow);
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Numeric counterpart of SetTextDisplayControl: sends a double through SetControlValue under
    /// the key.
    /// </summary>
    class DynamicControlAction : IIOHardwareAction
    {
        IDynamicControlObject ControlObject;
        bool immediateUpdate;
        double value;
        string _Key;

        public DynamicControlAction(IDynamicControlObject controlObject, string key, double value, bool immediateUpdate)
        {
            this.ControlObject = controlObject;
            _Key = key;
            this.value = value;
            this.immediateUpdate = immediateUpdate;
        }

        protected override bool DoExecute()
        {
            return ControlObject.SetControlValue(_Key, value, immediateUpdate);
        }


        protected override void PreAction()
        {
        }

        protected override void PostAction()
        {
        }
    }

    
}
