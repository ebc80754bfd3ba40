/*
 * Holds the reply to one client command: each SetResponse_ override stores its argument in a
 * public property, and CommandComplete signals ProcessingHandle once the base CommandComplete has
 * run. A caller can wait on ProcessingHandle and then read the properties the reply filled.
 * Properties that no SetResponse_ call touches keep their defaults.
 */
using ClientPlatform;
using System;
using System.Collections.Generic;
using System.Threading;

namespace IxnoVel
{
    class ClientCommandAdapter : PatGenCommandBase
    {
        public ManualResetEvent ProcessingHandle
        {
            get { return _ProcessingHandle; }
        }

        /// <summary>
        /// Created unsignaled, so a wait blocks until CommandComplete. Nothing in this class resets
        /// it, so later waits return at once.
        /// </summary>
        private ManualResetEvent _ProcessingHandle = new ManualResetEvent(false);

        public Version VersionNumber { get; set; }
        public string FingerPrint { get; set; }
        public IRamp Ramp { get; set; }
        public Dictionary<int, string> MonitorList { get; set; }
        public KeyValuePair<UInt16, string> CurrentMonitorID { get; set; }
        public string Caps { get; set; }
        public UInt16 CapVal { get; set; }
        public UInt16 CapMinVal { get; set; }
        public UInt16 CapMaxVal { get; set; }
        public UInt16 CapIncVal { get; set; }
        public UInt16 CapDefaultVal { get; set; }

        public GeneratorOptionsSet CurrentOptions { get; set; }

        public ClientCommandAdapter(Commands clientCommand)
            : base(clientCommand)
        {
            // These hold until SetResponse_GetDDC_Val overwrites them; every other capability
            // value starts at zero.
            CapIncVal = 1;
            CapMinVal = 0;
        }

        public override void SetResponse_GetVersion(Version versionNumber)
        {
            VersionNumber = versionNumber;
        }

        public override void SetResponse_GetSerial(string fingerPrint)
        {
            FingerPrint = fingerPrint;
        }

        public override void SetResponse_GetLUT(IRamp ramp)
        {
            Ramp = ramp;
        }

        public override void SetResponse_GetMonitors(Dictionary<int, string> monitorList)
        {
            MonitorList = monitorList;
        }

        public override void SetResponse_GetCurrentMonitor(KeyValuePair<UInt16, string> currentMonitorID)
        {
            CurrentMonitorID = currentMonitorID;
        }

        public override void SetResponse_GetDDC_Caps(string caps)
        {
            Caps = caps;
        }

        /// <summary>
        /// Arguments arrive in a different order from the assignments. For example, (0, 50, 100, 1,
        /// 75) gives CapVal 50, CapIncVal 1 and CapDefaultVal 75.
        /// </summary>
        public override void SetResponse_GetDDC_Val(UInt16 minVal, UInt16 val, UInt16 maxVal, UInt16 inc, UInt16 defaultVal)
        {
            CapMinVal = minVal;
            CapVal = val;
            CapMaxVal = maxVal;
            CapDefaultVal = defaultVal;
            CapIncVal = inc;
        }

        public override void CommandComplete(ResponseCommands response)
        {
            base.CommandComplete(response);
            // A waiter released here runs only after the base call has returned.
            ProcessingHandle.Set();
        }

        public override void SetResponse_GetGeneratorOptions(GeneratorOptionsSet currentOptions)
        {
            CurrentOptions = currentOptions;
        }
    }
}
