using System;
using Cal.CalIO;

namespace Cal.CalIO
{
    /// <summary>
    /// <para>EventArgs to be passed around during blocking I/O to describe the status of the IO.</para>
    /// </summary>
    public class BlockingIOEventArg : EventArgs
    {
        #region Public Props
        /// <summary>
        /// <para>This property is a string that describes the current status of the IO.</para>
        /// </summary>
        public string StatusMessage { get; set; }
        /// <summary>
        /// <para>This property describes the type of blocking event.</para>
        /// </summary>
        public BlockingStatusTypes BlockingType { get; set; }
        /// <summary>
        /// <para>This property is a TimeSpan that measures the amount of time remaining in the IO call.</para>
        /// </summary>
        public TimeSpan TimeRemaining { get; set; }
        /// <summary>
        /// <para>This property is the number of reads remaining.</para>
        /// </summary>
        public int ReadsRemaining { get; set; }
        /// <summary>
        /// <para>This property is a boolean that describes if the call can be canceled by the user.</para>
        /// </summary>
        public bool CanCancel { get; set; }
        #endregion


        /// <summary>
        /// Set by the constructor. Other code may pass an empty name, for example when a blocking
        /// session ends.
        /// </summary>
        public string BlockingDeviceName = "";

        /// <summary>
        /// Defaults to a static message with cancel allowed. Callers change these properties for
        /// progress or uncancellable steps.
        /// </summary>
        public BlockingIOEventArg(string blockingDeviceName)
        {
            BlockingDeviceName = blockingDeviceName;
            // The message is localized through the platform localizer, so its text follows the
            // current UI language.
            StatusMessage = CalAppPlatform.Localizer.LOC("CALIBRATION_STARTED");
            BlockingType = Cal.CalIO.BlockingStatusTypes.StaticMessage;
            CanCancel = true;
        }
    }
    public class RunTypeChangedEventArg : EventArgs
    {
        public RunType NewRunType { get; private set; }
        public RunTypeChangedEventArg(RunType newRunType)
        {
            NewRunType = newRunType;
        }
    }
}
