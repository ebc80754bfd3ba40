namespace hpdca.ux.Common
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Polls a state every PollIntervalInSeconds while monitoring and calls OnStateChangeDetected
    /// when the polled state is the WatchedState; a poll never overlaps the previous one. The call
    /// is posted to the synchronization context StartMonitoring ran on (the UI thread's), or made
    /// on the timer's thread when there was none.
    /// </summary>
    public abstract class StateChangeWatcher<T> : IDisposable
    {
        private readonly object pollLock = new object();
        private Timer timer;
        private Func<T> readState;
        private SynchronizationContext startContext;

        public T WatchedState { get; set; }

        public bool IsRunning { get; private set; }

        public abstract double PollIntervalInSeconds { get; }

        public void StartMonitoring(Func<T> readState)
        {
            StopMonitoring();
            this.readState = readState;
            startContext = SynchronizationContext.Current;
            OnStarting();
            IsRunning = true;
            TimeSpan interval = TimeSpan.FromSeconds(PollIntervalInSeconds);
            timer = new Timer(Poll, null, interval, interval);
        }

        public void StopMonitoring()
        {
            lock (pollLock)
            {
                if (!IsRunning)
                {
                    return;
                }
                IsRunning = false;
                timer.Dispose();
                timer = null;
            }
            OnMonitoringStopped();
        }

        private void Poll(object unused)
        {
            if (!Monitor.TryEnter(pollLock))
            {
                return;
            }
            try
            {
                if (!IsRunning)
                {
                    return;
                }
                OnPollTimeElapsed();
                T state = readState();
                if (EqualityComparer<T>.Default.Equals(state, WatchedState))
                {
                    if (startContext != null)
                    {
                        startContext.Post(unusedState => OnStateChangeDetected(state), null);
                    }
                    else
                    {
                        OnStateChangeDetected(state);
                    }
                }
            }
            finally
            {
                Monitor.Exit(pollLock);
            }
        }

        protected virtual void OnStarting()
        {
        }

        protected virtual void OnMonitoringStopped()
        {
        }

        protected virtual void OnPollTimeElapsed()
        {
        }

        protected abstract void OnStateChangeDetected(T newState);

        public void Dispose()
        {
            StopMonitoring();
        }
    }
}
