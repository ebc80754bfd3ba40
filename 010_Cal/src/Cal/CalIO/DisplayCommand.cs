using System;
using System.Threading;

namespace Cal.CalIO
{
    /// <summary>
    /// An automatic calibration run on a display: the IO conductor asks it for the next display
    /// IO command, reads the positions it names and hands it the measured state, until Completed.
    /// A read loop waits on PauseHandle and signals IsPausedHandle while it waits.
    /// </summary>
    public abstract class DisplayCommand : IIOCommandAction
    {
        protected DisplayCommand()
        {
            Log = new AutoCalLog(GetType());
        }

        public abstract DisplayCommandTypes DisplayCommandType { get; }
        internal abstract RunType RunType { get; }
        internal abstract bool IsInitialized { get; }
        public abstract bool Completed { get; }
        public abstract bool CompletedSuccessfully { get; }

        internal abstract int[] CurrentReadPositions();
        internal abstract IDisplayIOCommand GetCurrentIOCommand();
        public abstract void SetMeasuredState(CalDisplay display);

        /// <summary>
        /// The command's class, named in the IO log.
        /// </summary>
        public Type CommandType { get { return GetType(); } }

        IOCommandTypes IIOCommandAction.CommandType { get { return IOCommandTypes.DisplayIO; } }

        public AutoCalLog Log { get; protected set; }
        public virtual string StatusMessage { get; protected set; } = string.Empty;
        public BlockingStatusTypes BlockingType { get; protected set; }

        /// <summary>
        /// Whether the run measures black or white itself.
        /// </summary>
        public bool ReadsBlack { get; protected set; }
        public bool ReadsWhite { get; protected set; }

        /// <summary>
        /// Applied to the context's options before the run starts, when set.
        /// </summary>
        public DisplayCommandOptionsUpdater OptionsUpdater { get; set; }

        /// <summary>
        /// Set while reads may go on; reset to hold the read loop.
        /// </summary>
        public ManualResetEvent PauseHandle { get; } = new ManualResetEvent(true);
        public ManualResetEvent IsPausedHandle { get; } = new ManualResetEvent(false);

        internal virtual void UpdateReadParams(CalContext currentContext, ReadTypeInfo readInfo, CalPatternSource source, CalMeter meter, IOptions options)
        {
        }

        public virtual void CleanUpOnCancel()
        {
        }
    }
}
