/*
 * Reads the display's EDID string from the pattern source and keeps it in Edid; the action
 * succeeds only when a non-empty string came back, and nothing runs on completion.
 */
using System;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class GetEdidBasicCommand : PatternSourceBasicCommand
    {
        private string _Edid;
        public string Edid { get { return _Edid; } }

        public GetEdidBasicCommand()
        {
        }

        protected override bool OnAction()
        {
            if (source != null)
            {
                // The value is stored even when the read fails, so Edid can afterwards hold null
                // or an empty string.
                _Edid = source.GetEdid();
                if (!String.IsNullOrEmpty(_Edid))
                    return true;
                else return false;
            }

            return false;
        }

        protected override void OnCompleted(bool result)
        {
        }
    }
}
