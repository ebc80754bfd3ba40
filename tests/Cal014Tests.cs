using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using CalAppPlatform;
using CalBinding;
using hpdca.ux.Common;
using hpdca.ux.Events;
using Xunit;

namespace CalTests
{
    public class Cal014Tests
    {
        class LidHandler : IHandleEvent<LaptopLidStateChanged>
        {
            public List<LaptopLidState> Seen = new List<LaptopLidState>();
            public void Handle(LaptopLidStateChanged message) { Seen.Add(message.NewState); }
        }

        [Fact]
        public void PublishedEventReachesSubscribedHandlersOnly()
        {
            var first = new LidHandler();
            var second = new LidHandler();
            EventAggregator.Instance.Subscribe(first);
            EventAggregator.Instance.Subscribe(second);
            EventAggregator.Instance.Subscribe(first);
            EventAggregator.Instance.Publish(new LaptopLidStateChanged(LaptopLidState.Closed));
            EventAggregator.Instance.Unsubscribe(second);
            EventAggregator.Instance.Publish(new LaptopLidStateChanged(LaptopLidState.Open));
            EventAggregator.Instance.Publish(new CloseAppRequestEvent(false));
            EventAggregator.Instance.Unsubscribe(first);

            Assert.Equal(new List<LaptopLidState> { LaptopLidState.Closed, LaptopLidState.Open }, first.Seen);
            Assert.Equal(new List<LaptopLidState> { LaptopLidState.Closed }, second.Seen);
        }

        class LidWatcher : StateChangeWatcher<LaptopLidState>
        {
            public List<LaptopLidState> Reported = new List<LaptopLidState>();
            public override double PollIntervalInSeconds { get { return 0.01; } }
            protected override void OnStateChangeDetected(LaptopLidState newState) { Reported.Add(newState); }
        }

        class QueuedContext : SynchronizationContext
        {
            public BlockingCollection<Action> Posted = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) { Posted.Add(() => d(state)); }
        }

        [Fact]
        public void WatcherReportsOnlyTheWatchedStateOnItsStartingContext()
        {
            var states = new Queue<LaptopLidState>(new[] { LaptopLidState.Open, LaptopLidState.Null, LaptopLidState.Closed });
            var watcher = new LidWatcher { WatchedState = LaptopLidState.Closed };
            var context = new QueuedContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            watcher.StartMonitoring(() => states.Count > 1 ? states.Dequeue() : states.Peek());
            SynchronizationContext.SetSynchronizationContext(previous);

            Action report;
            Assert.True(context.Posted.TryTake(out report, 5000));
            Assert.Empty(watcher.Reported);
            report();
            watcher.StopMonitoring();
            Assert.False(watcher.IsRunning);
            Assert.Equal(new List<LaptopLidState> { LaptopLidState.Closed }, watcher.Reported);
        }

        class Source : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            object inner;
            public object Inner { get { return inner; } set { inner = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Inner")); } }
            double level;
            public double Level { get { return level; } set { level = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Level")); } }
        }

        class Target : SimpleDependencyObject
        {
            public static readonly SimpleDependencyProperty LevelProperty = SimpleDependencyProperty.Register("Level", typeof(double), typeof(Target),
                null, (d, v) => System.Math.Min((double)v, 100.0));
            public double Level { get { return (double)GetValue(LevelProperty); } }
        }

        [Fact]
        public void BoundPropertyFollowsItsSourcePath()
        {
            var root = new Source { Inner = new Source { Level = 5 } };
            var target = new Target();
            var changed = new List<string>();
            target.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            BindingOperations.SetBinding(target, Target.LevelProperty, new Binding("Inner.Level") { Source = root });
            Assert.Equal(5.0, target.Level);

            ((Source)root.Inner).Level = 250;
            Assert.Equal(100.0, target.Level);

            var oldInner = (Source)root.Inner;
            root.Inner = new Source { Level = 7 };
            Assert.Equal(7.0, target.Level);
            oldInner.Level = 1;
            Assert.Equal(7.0, target.Level);

            BindingOperations.ClearBinding(target, Target.LevelProperty);
            ((Source)root.Inner).Level = 9;
            Assert.Equal(7.0, target.Level);
            Assert.Equal(new[] { "Level", "Level", "Level" }, changed);
        }

        class Writer : ICalLogWriter
        {
            public List<string> Lines = new List<string>();
            public int LogLevel { get; set; }
            public void WriteLog(string device, string message) { Lines.Add(device + ": " + message); }
            public void WriteLogError(string device, string message) { Lines.Add("ERROR " + device + ": " + message); }
        }

        [Fact]
        public void LoggerHandsMessagesToItsWriter()
        {
            var writer = new Writer();
            AppLogger.SetLogWriter(writer);
            try
            {
                AppLogger.LogMessage(LoggingCategory.DEBUG, "a014");
                AppLogger.LogMessage(LoggingCategory.Error, "b014");
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Calibration, "c014");
            }
            finally
            {
                AppLogger.SetLogWriter(null);
            }
            Assert.Equal(new List<string> { "Debug: a014", "ERROR Error: b014", "Calibration: c014" }, writer.Lines.FindAll(l => l.EndsWith("014")));
        }

        [Fact]
        public void DllMessagesSplitErrorsFromWarningsAtTheLevel()
        {
            var errors = new List<int>();
            var warnings = new List<int>();
            DllErrorEventHandler onError = (s, e) => errors.Add(e.ErrorValue);
            DllErrorEventHandler onWarning = (s, e) => warnings.Add(e.ErrorValue);
            DllMessages.DllErrorEncountered += onError;
            DllMessages.DllWarningEncountered += onWarning;
            DllMessages.SetErrorLevel(1000);
            try
            {
                Assert.True(DllMessages.ReportError(null, 999));
                Assert.False(DllMessages.ReportError(null, 1000));
            }
            finally
            {
                DllMessages.DllErrorEncountered -= onError;
                DllMessages.DllWarningEncountered -= onWarning;
            }
            Assert.Contains(999, errors);
            Assert.DoesNotContain(1000, errors);
            Assert.Contains(1000, warnings);
            Assert.DoesNotContain(999, warnings);
        }

        public class Settings { public string Name; public int Level; }

        [Fact]
        public void CompressedXmlReadsBackAndNothingIsDecrypted()
        {
            var path = Path.GetTempFileName();
            try
            {
                CalXML_Writer.WriteXMLString(path, new Settings { Name = "x", Level = 3 }, true);
                Assert.Equal(0x1f, File.ReadAllBytes(path)[0]);
                var back = CalXML_Writer.GetSerializedData<Settings>(path);
                Assert.Equal("x", back.Name);
                Assert.Equal(3, back.Level);
                Assert.False(CalXML_Writer.DecryptTo(path, path + ".out"));
                Assert.False(File.Exists(path + ".out"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SourcePatternOffChannelsUseTheZeroCodeOfTheRange()
        {
            var pattern = new SourcePattern { Color = GamutColor.Cyan, Level = 200, Is8Bit = true };
            Assert.Equal(new[] { 16, 200, 200 }, new[] { pattern.RedLevel, pattern.GreenLevel, pattern.BlueLevel });
            pattern.Is8Bit = false;
            Assert.Equal(64, pattern.RedLevel);
            pattern.IsVideoLevel = false;
            Assert.Equal(0, pattern.RedLevel);
            Assert.Equal(4096, AppUtility.GetBitFromPercent(0, 16, true));
            Assert.Equal(100.0, AppUtility.GetPercentActualFromBit(60160, 16, true), 6);
        }
    }
}
