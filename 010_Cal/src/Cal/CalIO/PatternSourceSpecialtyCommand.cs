/*
 * Displays specialty calibration patterns through a CalPatternSource, either built from command
 * strings or supplied as a ready RGB pattern. Each execution writes the min and max from GetMinMax
 * over the calibration data into the pattern's MinY and MaxY. It then hands the pattern, LUT,
 * options, prompt and wait handle to ShowPattern. Any exception is swallowed and the wait handle
 * is set, releasing a thread waiting on it.
 */
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Builds a fresh SourcePattern from the stored command strings on every execution, so the
    /// stored fields are never modified.
    /// </summary>
    public class PatternSourceSpecialtyCommand : PatternSourceCommand
    {
        private string patternCommand;
        private string metaCommand;
        private string name;

        public PatternSourceSpecialtyCommand(string command, string metaCommand, string name, 
            PatternShowTypes showPattern)
            : base (RunType.Specialty, showPattern)
        {
            patternCommand = command;
            this.metaCommand = metaCommand;
            this.name = name;
        }

        public string PatternCommand { get { return patternCommand; } }

        /// <summary>
        /// Display the pattern, wait for commands to complete.
        /// </summary>
        /// <param name="source">The CalPatternSource to use to send the pattern command.</param>
        /// <param name="patternLUT">Pattern LUT.</param>
        /// <param name="data">The data to get min & max calorimetry.</param>
        /// <param name="options">Options in the calibration.</param>
        /// <param name="prompt">The object to prompt.</param>
        /// <param name="waitHandle">The AutoResetEvent that will be set when done</param>
        internal override void ExecuteSourceCommand (CalPatternSource source, PatternAdaptive3D_Spline patternLUT, CalData[] data, IOptions options, IUserInteraction prompt, AutoResetEvent waitHandle)
        {
            try
            {
                SourcePattern p = new SourcePattern () { Command = patternCommand, MetaCommand = metaCommand, PatternName = name, 
                    Is8Bit = options.Is8Bit, IsSpecialty = true };
                double min, max;
                // The min and max derived from the calibration data bound the pattern's Y range.
                this.GetMinMax(data, out min, out max);
                p.MinY = min;
                p.MaxY = max;
                // This variant passes an empty status message.
                source.ShowPattern(p, patternLUT, options, prompt, myShowPattern, waitHandle, "");
            }
            catch
            {
                // If ShowPattern never ran to completion, setting the handle here keeps a caller
                // waiting on it from blocking indefinitely.
                waitHandle.Set();
            }
        }
    }
    public class PatternSourceSpecialtyRGBCommand : PatternSourceCommand
    {
        /// <summary>
        /// One caller-supplied instance, so repeated executions overwrite its MinY and MaxY in
        /// place.
        /// </summary>
        private RGB_SourcePattern pattern;
        public PatternSourceSpecialtyRGBCommand (RGB_SourcePattern pattern, PatternShowTypes showPattern)
            : base(RunType.Specialty, showPattern)
        {
            this.pattern = pattern;
        }
        /// <summary>
        /// Forwarded to ShowPattern unchanged; it stays null unless a caller sets it.
        /// </summary>
        public string status_msg { get; set; }

        internal override void ExecuteSourceCommand (CalPatternSource source, PatternAdaptive3D_Spline patternLUT, CalData[] data, IOptions options, IUserInteraction prompt, AutoResetEvent waitHandle)
        {
            try
            {
                double min, max;
                this.GetMinMax(data, out min, out max);
                pattern.MinY = min;
                pattern.MaxY = max;
                source.ShowPattern(pattern, patternLUT, options, prompt, myShowPattern, waitHandle, status_msg);
            }
            catch
            {
                waitHandle.Set();
            }
        }
    }
}
