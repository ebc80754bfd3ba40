/*
 * Resets the display's wall inside a blocking-IO operation named after the display, showing the
 * localized INITIALIZING_WALL status meanwhile. PreAction opens the operation and PostAction
 * closes it, each after the base step. IsLongRunning is fixed at true, and DoExecute reports
 * success whatever ResetWall does.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class Reset_Wall_Direct : DisplayHardwareAction
    {
        public bool IsLongRunning
        {
            get
            {
                return true;
            }
        }

        public Reset_Wall_Direct(DisplayHardwareResponse display)
            : base(display)
        {
        }

        protected override void PreAction()
        {
            base.PreAction();
            IOManager.Instance.StartBlockingIO(null, new BlockingIOEventArg(this.theDisplay.Name));
            IOManager.Instance.OnBlockingIO_StatusChanged(Localizer.LOC("INITIALIZING_WALL"), false);
        }

        protected override bool DoExecute()
        {
            theDisplay.ResetWall();
            
            return true;

        }

        protected override void PostAction()
        {
            base.PostAction();
            IOManager.Instance.EndBlockingIO(null, new BlockingIOEventArg(this.theDisplay.Name));
        }
    }
}
