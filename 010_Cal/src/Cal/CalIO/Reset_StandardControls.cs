/*
 * Resets the display's 3D LUT, passing true, while a blocking-IO operation named after the display
 * is open with the localized CLEARING_3D_LUT status; PreAction opens it after the base pre-action
 * and PostAction closes it after the base post-action.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class Reset_StandardControls : DisplayHardwareAction
    {
        public Reset_StandardControls(DisplayHardwareResponse display)
            : base(display)
        {
        }

        protected override void PreAction()
        {
            base.PreAction();
            IOManager.Instance.StartBlockingIO(null,new BlockingIOEventArg(this.theDisplay.Name));
            IOManager.Instance.OnBlockingIO_StatusChanged(Localizer.LOC("CLEARING_3D_LUT"), true);
        }

        protected override bool DoExecute()
        {
            theDisplay.Reset_3D_Lut(true);
            return true;
        }

        protected override void PostAction()
        {
            base.PostAction();
            IOManager.Instance.EndBlockingIO(null,new BlockingIOEventArg(this.theDisplay.Name));
        }
    }
}
