/*
 * Defines meter-detection states as bit flags that can be combined, and the view-model contract
 * for selecting, releasing and configuring meters.
 */
using System;
using WorkstationUI_WPF.peltavan.Models;

namespace WorkstationUI_WPF
{
    [Flags]
    public enum MeterDetectionResult
    {
        /// <summary>
        /// Zero means no bit is set, so this state can only be tested by equality:
        /// HasFlag(NoMetersFound) is true for any value.
        /// </summary>
        NoMetersFound = 0,
        InProgress = 1,
        BuildInMeterFound = 2,
        InternalMeterFoundLookingForExternalMeter = 4,
        ExternalMeterFound = 8,
        BothMetersPresent = 16,
        IgnoreExternal = 32,
    }

    public interface ICloseLidViewModel
    {
        bool SelectMeter(CalMeterCategory category, bool calibrateSensor = false);
        void ReleaseMeters();
        CalMeterCategory? SelectedMeterType { get; }
        MeterDetectionResult MetersFound { get; }
        void SetMeterMode(int edr_id);
    }
}
