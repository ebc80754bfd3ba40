/*
 * A one-shot display command that pushes a measured data set to the display, together with its run
 * type and the options' gamut coordinates. It counts as initialized once SetMeasuredState runs. It
 * counts as completed, and completed successfully, as soon as GetCurrentIOCommand hands out its
 * SendDataCommand, and nothing resets that flag afterwards.
 */
using CalAppPlatform;
using System.Linq;

namespace Cal.CalIO
{
    public class SendData : DisplayCommand
    {
        private RunType _RunType;
        private IOptionsForIO Options;
        private CalDataSet Data;
        private bool _IsInitialized;
        private bool _IsCompleted;

        public override DisplayCommandTypes DisplayCommandType => DisplayCommandTypes.PushData;

        internal override RunType RunType => _RunType;

        public SendData(CalDataSet data, IOptionsForIO options)
        {
            Data = data;
            Options = options;
            _RunType = Data.TheRunType;
            StatusMessage = string.Format(Localizer.LOC("SEND_DATA_STATUS"), (object)Localizer.LOC(_RunType.ToString()));
        }

        public override void SetMeasuredState(CalDisplay display) => _IsInitialized = true;

        /// <summary>
        /// Lists the pattern index of every measurement in order; for example, points at patterns
        /// 0, 5 and 10 give [0, 5, 10].
        /// </summary>
        internal override int[] CurrentReadPositions() => Data.Measurements.Select(point => point.PatternIndex).ToArray();

        internal override bool IsInitialized => _IsInitialized;

        public override bool Completed => _IsCompleted;

        public override bool CompletedSuccessfully => _IsCompleted;

        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            _IsCompleted = true;
            return (IDisplayIOCommand)new SendDataCommand(Data, _RunType, Options.GamutCoordinates);
        }
    }
}
