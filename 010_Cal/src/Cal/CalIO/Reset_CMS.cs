/*
 * Resets the display's CMS inside a blocking-IO operation named after the display, showing the
 * localized CLEARING_CMS status meanwhile; PreAction opens the operation and PostAction closes it,
 * each after the base step.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class Reset_CMS : DisplayHardwareAction
    {
        public Reset_CMS(DisplayHardwareResponse display)
            : base(display)
        {
        }

        protected override void PreAction()
        {
            base.PreAction();
            IOManager.Instance.StartBlockingIO(null, new BlockingIOEventArg(this.theDisplay.Name));
            IOManager.Instance.OnBlockingIO_StatusChanged(Localizer.LOC("CLEARING_CMS"), false);
        }

        protected override bool DoExecute()
        {
            theDisplay.ResetCMS();
            return true;
        }

        protected override void PostAction()
        {
            base.PostAction();
            IOManager.Instance.EndBlockingIO(null, new BlockingIOEventArg(this.theDisplay.Name));
        }
    }
}
