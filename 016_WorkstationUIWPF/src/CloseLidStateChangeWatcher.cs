/*
 * Polls a meter's lid state once per second and reports each change, either through the optional
 * callback or, when none was given, by publishing LaptopLidStateChanged.
 */
using System;

using Cal.CalIO;
using hpdca.ux.Common;
using hpdca.ux.Events;

namespace WorkstationUI_WPF
{
    public class CloseLidStateChangeWatcher : StateChangeWatcher<LaptopLidState>
    {
        readonly CalMeter meter;
        LaptopLidState currentState;
        Action stateChangeCallback;

        public CloseLidStateChangeWatcher(CalMeter meter, Action stateChangeCallback = null)
        {
            this.meter = meter;
            this.stateChangeCallback = stateChangeCallback;
        }

        public override double PollIntervalInSeconds
        {
            get { return 1.0; }
        }

        /// <summary>
        /// Returns Null when the meter cannot report the lid state or reports a value matching
        /// neither Closed nor Open. The meter is dereferenced directly, so it must not be null.
        /// </summary>
        public static LaptopLidState GetLidState(CalMeter meter)
        {
            int state;
            if (meter.TryGetLidState(out state))
            {
                return ToLidState(state);
            }

            return LaptopLidState.Null;
        }

        /// <summary>
        /// On lid-capable meters, turns off the meter's own lid-state setting while monitoring
        /// (OnMonitoringStopped turns it back on). It also records the starting state, so an
        /// unchanged first reading is filtered out in OnStateChangeDetected.
        /// </summary>
        protected override void OnStarting()
        {
            if (this.meter != null && this.meter.IsLidSupported)
            {
                this.meter.EnableLidState(false);
                this.currentState = GetLidState(this.meter);
            }
        }

        protected override void OnMonitoringStopped()
        {
            if (this.meter != null && this.meter.IsLidSupported)
            {
                this.meter.EnableLidState(true);
            }
        }

        protected override void OnPollTimeElapsed()
        {}

        protected override void OnStateChangeDetected(LaptopLidState newState)
        {
            // Repeats of the last recorded state are ignored.
            if (newState != this.currentState)
            {
                this.currentState = newState;
                if (this.stateChangeCallback != null)
                {
                    this.stateChangeCallback.Invoke();
                }
                else
                {
                    EventAggregator.Instance.Publish(new LaptopLidStateChanged(newState));
                }
            }
        }

        static LaptopLidState ToLidState(int value)
        {
            // Compares the raw value against the enum's own numeric values.
            if (value == (int)LaptopLidState.Closed)
            {
                return LaptopLidState.Closed;
            }
            else if (value == (int)LaptopLidState.Open)
            {
                return LaptopLidState.Open;
            }
            else
            { 
                return LaptopLidState.Null;
            }
        }
    }
}
