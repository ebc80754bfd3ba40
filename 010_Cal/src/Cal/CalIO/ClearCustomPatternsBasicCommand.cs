/*
 * Sends the CLEAR_USER_PATTERNS command to the pattern source through the basic-command flow,
 * passing the inverse of the 8-bit option as the third argument.
 */
namespace Cal.CalIO
{
    public class ClearCustomPatternsBasicCommand : PatternSourceBasicCommand
    {
        public ClearCustomPatternsBasicCommand()
        {
            patternCommand = "CLEAR_USER_PATTERNS";
        }

        protected override bool OnAction()
        {
            if (source != null)
            {
                if (source.ExecuteCommandV4(patternCommand, 0, !options.Is8Bit))
                    return true;
            }

            return false;
        }

        protected override void OnCompleted(bool result)
        {
            if (source != null)
            {
                // The source's pattern list is refreshed only after a successful clear; a failed
                // or skipped command leaves it as it was.
                if (result)
                    source.RefreshPatterns();
            }
        }
    }
}
