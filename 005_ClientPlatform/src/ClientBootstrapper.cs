using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ClientPlatform
{
    /// <summary>
    /// The workstation client's platform: its monitors and the queue its pattern generator and
    /// monitor commands run through.
    /// </summary>
    public abstract class ClientBootstrapper : System.ComponentModel.INotifyPropertyChanged
    {
        protected ClientBootstrapper()
        {
            CommandQueue = new CommandQueue(ProcessCommand);
            PatternSettings = new PatternSettings();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>The pattern the generator shows now, for the window that paints it.</summary>
        public PatternSettings PatternSettings { get; private set; }

        public CommandQueue CommandQueue { get; private set; }

        public MonitorObserverBase MonitorObserver { get; protected set; }

        /// <summary>
        /// Carries out one command (reply through its SetResponse_ methods) and tells how it went.
        /// </summary>
        protected abstract ResponseCommands ProcessCommand(PatGenCommandBase command);
    }

    /// <summary>
    /// The pattern generator's current pattern; a change is raised as CurrentPattern.
    /// </summary>
    public class PatternSettings : System.ComponentModel.INotifyPropertyChanged
    {
        private CalAppPlatform.ISourcePattern currentPattern;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public CalAppPlatform.ISourcePattern CurrentPattern
        {
            get { return currentPattern; }
            set
            {
                currentPattern = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentPattern"));
            }
        }
    }

    /// <summary>
    /// Runs queued commands one at a time, in order, on its own thread, and completes each with
    /// the processor's response (NACK when the processor throws).
    /// </summary>
    public class CommandQueue
    {
        private readonly BlockingCollection<PatGenCommandBase> queue = new BlockingCollection<PatGenCommandBase>();
        private readonly Func<PatGenCommandBase, ResponseCommands> processor;

        public CommandQueue(Func<PatGenCommandBase, ResponseCommands> processor)
        {
            this.processor = processor;
            var worker = new Thread(Run) { IsBackground = true, Name = "ClientCommandQueue" };
            worker.Start();
        }

        public void EnqueueSyncCommand(PatGenCommandBase command)
        {
            queue.Add(command);
        }

        private void Run()
        {
            foreach (var command in queue.GetConsumingEnumerable())
            {
                ResponseCommands response;
                try
                {
                    response = processor(command);
                }
                catch (Exception ex)
                {
                    CalAppPlatform.AppLogger.WriteExceptionMessage(ex);
                    response = ResponseCommands.NACK;
                }
                command.CommandComplete(response);
            }
        }
    }
}
