/*
 * Carries the MeterMode a profile switched to, set in the constructor and read-only to other code.
 */
using CalAppPlatform;
using Cal.CalIO;
using System;

namespace CalMAN_Workflow
{
    public class ProfileModeChangedEventArgs : EventArgs
    {
        public MeterMode NewMode { get; private set; }
        public ProfileModeChangedEventArgs(MeterMode newMode)
        {
            this.NewMode = newMode;
        }
    }
}
