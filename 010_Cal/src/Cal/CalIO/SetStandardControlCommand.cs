/*
 * Writes one named numeric control to the display, passing the immediate flag through, and can
 * then block the executing thread for a set number of milliseconds.
 */
using System.Threading;

namespace Cal.CalIO
{
    public class SetStandardControlCommand : IDisplayIOCommand
    {


        bool immediateUpdate;
        double value;
        string controlType;
        int sleepTime= 0;

        public bool IsLongRunning
        {
            get
            {
                return false;
            }
        }

        public SetStandardControlCommand(string key, double value,bool immediateUpdate )
        {
            this.controlType = key;
            this.value = value;
            this.immediateUpdate = immediateUpdate;


        }

        public SetStandardControlCommand(string key, double value, bool immediateUpdate,int sleepTime):this(key,value, immediateUpdate)
        {
            this.sleepTime = sleepTime;
        }

        public void Execute(CalDisplay myDisplay)
        {
            myDisplay.SetControlValue(controlType,value,immediateUpdate);

            // The sleep comes after the write and delays whatever runs next on this thread; a zero
            // or negative time skips it.
            if (sleepTime > 0)
            {
                Thread.Sleep(sleepTime);
            }

        }
    } // set Control
}
