/*
 * Meter command for a uniformity run that reads ANSI values and carries a list of integer pairs as
 * Segments.
 */
using System;
using System.Collections.Generic;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class MeterANSICommand : MeterCommand
    {
        public List<Tuple<int, int>> Segments { get; private set; }

        public MeterANSICommand() : base(RunType.Uniformity, MeterCommandTypes.ReadANSI)
        {
            // Segments is empty by default.
            Segments = new List<Tuple<int, int>>();
        }

        public MeterANSICommand(List<Tuple<int, int>> segments) : base(RunType.Uniformity, MeterCommandTypes.ReadANSI)
        {
            // The caller's list reference is kept as is, so later changes to that list show
            // through Segments.
            Segments = segments;
        }

    }
}
