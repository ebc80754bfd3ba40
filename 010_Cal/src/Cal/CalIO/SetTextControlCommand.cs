/*
 * Holds a control key and its text and, on Execute, hands both with the immediate flag to the
 * display's SetControlStringValue.
 */
namespace Cal.CalIO
{
    internal class SetTextControlCommand : IDisplayIOCommand
    {

 

        bool immediateUpdate;
        string value;
        string controlType;

        public bool IsLongRunning
        {
            get
            {
                return false;
            }
        }

        public SetTextControlCommand(string key, string value, bool immediateUpdate)
        {
            this.controlType = key;
            this.value = value;
            this.immediateUpdate = immediateUpdate;
        }

        public void Execute(CalDisplay myDisplay)
        {
            myDisplay.SetControlStringValue(controlType, value, immediateUpdate);

        }
    }
}
