/*
 * Base for simple pattern-source commands. ExecuteSourceCommand stores the run's source, LUT,
 * data, options, prompt and wait handle in fields, then passes OnAction and OnCompleted to the
 * source's ExecuteSourceBasicCommand and keeps its return value, which Result exposes. Subclasses
 * supply only these two callbacks and read the stored fields inside them, so the fields must be
 * set before the source call.
 */
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    public abstract class PatternSourceBasicCommand : PatternSourceCommand
    {
        protected string patternCommand;

        protected bool result;
        public string PatternCommand { get { return patternCommand; } }
        public bool Result { get { return result; } }

        protected CalPatternSource source;
        protected PatternAdaptive3D_Spline patternLUT;
        protected CalData[] data;
        protected IOptions options;
        protected IUserInteraction prompt;
        protected AutoResetEvent waitHandle;

        public PatternSourceBasicCommand() : base(RunType.None, PatternShowTypes.NoAction) { }

        internal override void ExecuteSourceCommand(CalPatternSource source, PatternAdaptive3D_Spline patternLUT, CalData[] data, IOptions options, IUserInteraction prompt, AutoResetEvent waitHandle)
        {
            this.source = source;
            this.patternLUT = patternLUT;
            this.data = data;
            this.options = options;
            this.prompt = prompt;
            this.waitHandle = waitHandle;

            // If the source call throws, the exception is swallowed and the wait handle is
            // signalled, so a thread waiting on it is released; result then keeps its previous
            // value.
            try
            {
                result = source.ExecuteSourceBasicCommand(waitHandle, OnAction, OnCompleted);
            }
            catch
            {
                waitHandle.Set();
            }
        }

        /// <summary>
        /// Process source command.
        /// </summary>
        protected abstract bool OnAction();

        /// <summary>
        /// Allows you to process information after the command completes.
        /// </summary>
        protected abstract void OnCompleted(bool result);
    }
}
