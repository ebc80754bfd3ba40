/*
 * Immutable outcome of a calibration run: completion and success flags, an error text and an
 * optional payload, all fixed at construction.
 */
namespace WorkstationUI_WPF
{
    public class CalibrationResult : ICalibrationResult
    {
        readonly bool completed;
        readonly bool succeeded;
        readonly string errorDescription;
        readonly object result;

        /// <summary>
        /// The default is a completed, successful run with an empty error text and a null Result.
        /// </summary>
        public CalibrationResult()
        {
            this.completed = true;
            this.succeeded = true;
            this.errorDescription = string.Empty;
        }

        public CalibrationResult(bool completed, bool succeeded, string errorDescription, object result = null)
        {
            this.completed = completed;
            this.succeeded = succeeded;
            this.errorDescription = errorDescription;
            this.result = result;
        }

        public bool Completed
        {
            get { return this.completed; }
        }

        public bool Succeeded
        {
            get { return this.succeeded; }
        }

        public string ErrorDescription
        {
            get { return this.errorDescription; }
        }

        public object Result
        {
            get { return this.result; }
        }
    }
}
