using System;
using System.Collections.Generic;

namespace ClientPlatform
{
    /// <summary>
    /// One command for the pattern generator / monitors, with its arguments in PatternData. The
    /// processor fills in the reply through the SetResponse_ methods, then calls CommandComplete.
    /// </summary>
    public abstract class PatGenCommandBase
    {
        protected PatGenCommandBase(Commands command)
        {
            Command = command;
            PatternData = new Dictionary<PatternDataType, object>();
        }

        public Commands Command { get; private set; }

        public Dictionary<PatternDataType, object> PatternData { get; private set; }

        public ResponseCommands Response { get; private set; }

        public virtual void SetResponse_GetVersion(Version versionNumber) { }
        public virtual void SetResponse_GetSerial(string fingerPrint) { }
        public virtual void SetResponse_GetLUT(IRamp ramp) { }
        public virtual void SetResponse_GetMonitors(Dictionary<int, string> monitorList) { }
        public virtual void SetResponse_GetCurrentMonitor(KeyValuePair<UInt16, string> currentMonitorID) { }
        public virtual void SetResponse_GetDDC_Caps(string caps) { }
        public virtual void SetResponse_GetDDC_Val(UInt16 minVal, UInt16 val, UInt16 maxVal, UInt16 inc, UInt16 defaultVal) { }
        public virtual void SetResponse_GetGeneratorOptions(GeneratorOptionsSet currentOptions) { }

        public virtual void CommandComplete(ResponseCommands response)
        {
            Response = response;
        }
    }
}
