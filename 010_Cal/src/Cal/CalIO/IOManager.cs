/*
 * Runs a single background worker that executes queued I/O commands one at a time, in order, while
 * asynchronous commands go straight to IOConductor. Callers enqueue under the shared lock and
 * signal an auto-reset event. The worker drains the queue and blocks on the cancel and queue
 * events when it is idle. Cancel and CancelAll rewrite the queue under the same lock and release
 * waiting clients through each command's WaitHandle. Dispose nulls the queue, wakes the worker and
 * waits for it to signal disposeHandle before freeing the events. Blocking-I/O and run-type events
 * are relayed to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cal.CalIO
{
    public sealed class IOManager : IDisposable
    {
        /// <summary>
        /// Guards lazy creation of the single instance held in _IOManager.
        /// </summary>
        private static object singletonLock = new object();
        private static IOManager _IOManager;

        /// <summary>
        /// Holds pending synchronous commands. It is only touched under locker, and Cancel may
        /// replace the whole object, so it must never be cached outside the lock.
        /// </summary>
        private Queue<ICalCommand> syncCommandQueue = new Queue<ICalCommand>();
        private object locker = new object();
        /// <summary>
        /// Auto-reset, so each Set releases at most one wait by the worker. Several Sets made while
        /// the worker is busy collapse into one, which is harmless because the worker empties the
        /// queue before it waits again.
        /// </summary>
        EventWaitHandle syncQueueWaitHandle = new AutoResetEvent(false); 
        /// <summary>
        /// Starts signalled. Cancel, CancelAll and Dispose reset it while they rewrite the queue,
        /// so an idle worker holds at its first WaitOne until the rewrite is over.
        /// </summary>
        ManualResetEvent cancelHandle = new ManualResetEvent(true);
        /// <summary>
        /// Set by the worker as its last act, so that Dispose(true) can wait for the loop to end
        /// before freeing the other events.
        /// </summary>
        ManualResetEvent disposeHandle = new ManualResetEvent(false);
        private bool disposedValue;

        private Thread syncWorker;
        public event RunTypeChangedEventHandler RunTypeChanged;
        public event BlockingIOEventHandler BlockingIO_StatusUpdate;
        public event BlockingIOEventHandler BlockingIOStarting;
        public event BlockingIOEventHandler BlockingIOEnding;



        private IOManager()
        {
            // Create and start a separate thread that works through the IO queue.
            syncWorker = new Thread(SyncWork);
            // Background, so the worker does not keep the process alive at shutdown.
            syncWorker.IsBackground = true;
            syncWorker.SetApartmentState(ApartmentState.MTA);
            syncWorker.Name = "IOManager";
            syncWorker.Start();
        }
        /// <summary>
        /// Creates the manager, and with it the worker thread, on first access; the lock makes
        /// concurrent first calls share one instance.
        /// </summary>
        public static IOManager Instance
        {
            get
            {
                lock (singletonLock)
                {
                    if (_IOManager == null)
                    {
                        _IOManager = new IOManager();
                    }
                }
                return _IOManager;
            }
        }
        /// <summary>
        /// Exposes the same lock that guards the queue, so outside code can serialise with enqueue
        /// and cancel.
        /// </summary>
        public object SyncRoot
        {
            get { return locker; }
        }

        /// <summary>
        /// Null commands are ignored but the worker is still signalled. It then finds the queue
        /// empty and goes back to waiting.
        /// </summary>
        public void EnqueueSyncCommand(ICalCommand newCommand)
        {
            lock (locker)
            {
                if (newCommand != null)
                {
                    syncCommandQueue.Enqueue(newCommand);
                }
            }
            // Signalled outside the lock, so the woken worker can take the lock at once to
            // dequeue.
            syncQueueWaitHandle.Set();
        }

        public void ExecuteAsyncCommand(ICalCommand newCommand)
        {
            if (newCommand == null)
            {
                throw new ArgumentNullException("Command cannot be null");
            }
            // Bypasses the queue and the worker thread. The worker itself passes false, which its
            // own comment describes as using the current thread.
            IOConductor.ProcessCommand(newCommand, true);
        }

        /// <summary>
        /// Drops every queued command without running it.
        /// </summary>
        public void CancelAll()
        {
            lock (locker)
            {
                cancelHandle.Reset();
                while (syncCommandQueue.Count > 0)
                {
                    ICalCommand cmd = syncCommandQueue.Dequeue();
                    // Setting the handle releases any client blocked on the command as if it had
                    // finished.
                    cmd.WaitHandle.Set();
                }
                cancelHandle.Set();
            }
        }

        /// <summary>
        /// Removes queued context commands that include the given context and keeps all other
        /// commands in their original order.
        /// </summary>
        public void Cancel(CalContext context)
        {
            lock (locker)
            {
                cancelHandle.Reset();
                // This flag is what ContextIOCommand.WasCancled reads, so a command for this
                // context that is already running can also see the cancel.
                context.IOCancled = true;
                Queue<ICalCommand> cleanQueue = new Queue<ICalCommand>();
                ICalCommand command;
                bool containsContext = false;
                // Example: with queue [A(ctx1), B(ctx1, ctx2), C(non-context)], cancelling ctx2
                // signals B and leaves [A, C]. Null entries are dropped.
                while (syncCommandQueue.Count > 0)
                {
                    command = syncCommandQueue.Dequeue();
                    // Queued commands that are not context commands are kept in their order.
                    if (command != null && command.CalCommandType == CalCommandTypes.IOContextCommand)//The underlying command is a ContextCommand
                    {
                        containsContext = false;
                        foreach (CalContext curContext in (command as ContextIOCommand).Contexts)
                        {

                            if (curContext == context) //The context passed in must be finished now
                            {
                                containsContext = true;
                                command.WaitHandle.Set(); //Let the waiting client know that the command is finished
                            }
                        }
                        // A command that names the cancelled context is signalled once for each
                        // matching entry and is then left out of the rebuilt queue.
                        if (!containsContext) //If the command did not include the cancled context, keep it in the queue
                            cleanQueue.Enqueue(command);
                    }
                    else if (command != null)
                    {
                        cleanQueue.Enqueue(command);
                    }
                }
                // Replaces the queue object, which is why SyncWork re-reads syncCommandQueue
                // inside the lock.
                syncCommandQueue = cleanQueue;
                cancelHandle.Set();
            }
        }

        /// <summary>
        /// Worker loop: dequeue under the lock, run outside it, and wait on the events when nothing
        /// is queued. It exits when Dispose nulls the queue or a null entry is dequeued.
        /// </summary>
        private void SyncWork()
        {
            while (syncCommandQueue != null)
            {
                ICalCommand command = null;
                lock (locker)//Block incase Dispose is called
                {
                    if (syncCommandQueue == null)
                    {
                        break;
                    }
                    if (syncCommandQueue.Count > 0)
                    {
                        command = syncCommandQueue.Dequeue();
                        // EnqueueSyncCommand never adds nulls, so this exit is reached only if a
                        // null gets into the queue some other way.
                        if (command == null)
                        {
                            break;
                        }
                    }
                }
                if (command != null)
                {
                    try
                    {
                        IOConductor.ProcessCommand(command,false);//Use the current thread
                    }
                    catch (Exception ex)
                    {
                        // After a failed command, every remaining queued command is signalled
                        // without running, so no client stays blocked. The worker then keeps
                        // looping.
                        lock (locker)
                        {
                            if (syncCommandQueue != null)
                            {
                                while (syncCommandQueue.Count > 0)
                                {
                                    syncCommandQueue.Dequeue().WaitHandle.Set();
                                }
                            }
                        }
                        // The exception is rethrown on the UI side by posting a delegate that
                        // throws, wrapped with the original as its inner exception. The worker
                        // thread keeps running.
                        CalAppPlatform.CalUISync.Instance.DoPostAsync_(a => { throw new Exception("Excepetion in IO queue", ex); });
                    }

                }
                else
                {
                    //Wait here for a dequeue or for someone to end the work
                    cancelHandle.WaitOne();
                    // Waits here until an enqueue, or Dispose, sets the queue event.
                    syncQueueWaitHandle.WaitOne();
                }
            }
            // Lets Dispose(true) know that the worker has left the loop.
            disposeHandle.Set();
        }

        #region Blocking IO 
        public void StartBlockingIO(object sender, BlockingIOEventArg e)
        {
            if (BlockingIOStarting != null)
                BlockingIOStarting(sender, e);
        }
        public void EndBlockingIO(object sender, BlockingIOEventArg e)
        {
            if (BlockingIOEnding != null)
                BlockingIOEnding(sender, e);
        }
        public void OnBlockingIO_StatusChanged(String message, bool canCancel = true)
        {
            BlockingIOEventArg e = new BlockingIOEventArg("") { StatusMessage = message, CanCancel = canCancel };
            if (BlockingIO_StatusUpdate != null)
                BlockingIO_StatusUpdate(this, e);
        }
        /// <summary>
        /// Builds the status arguments from the command. Time remaining and reads remaining are
        /// filled only when the command also implements ITimedCommand or IFixedReadCommand.
        /// </summary>
        public void OnBlockingIO_StatusChanged(DisplayCommand command, bool canCancel = true)
        {
            BlockingIOEventArg e = new BlockingIOEventArg("") { StatusMessage = command.StatusMessage, CanCancel = canCancel };
            e.BlockingType = command.BlockingType;
            if (command is ITimedCommand)
                e.TimeRemaining = (command as ITimedCommand).TimeRemaining;
            if (command is IFixedReadCommand)
                e.ReadsRemaining = (command as IFixedReadCommand).ReadsRemaing;
            if (BlockingIO_StatusUpdate != null)
                BlockingIO_StatusUpdate(this, e);
        }
        #endregion Blockie IO

        internal void OnRunTypeChanged(RunType newRunType)
        {
            if (RunTypeChanged != null)
                RunTypeChanged(this, new RunTypeChangedEventArg(newRunType));
        }

        /// <summary>
        /// Clears and nulls the queue under the lock. Only the disposing path wakes the worker,
        /// waits for it to exit and then disposes the three events.
        /// </summary>
        private void Dispose(bool disposing)
        {
            bool waitForWorker = false;
            lock (SyncRoot)
            {
                cancelHandle.Reset();
                if (!disposedValue)
                {
                    // Nulling the queue is the signal the worker loop checks to end.
                    if (syncCommandQueue != null)
                    {
                        syncCommandQueue.Clear();
                        syncCommandQueue = null;
                    }
                    // The finalizer path (disposing false) does not mark the object disposed and
                    // does not wait for the worker.
                    if (disposing)
                    {
                        syncQueueWaitHandle.Set();
                        cancelHandle.Set();
                        waitForWorker = true;
                        disposedValue = true;
                    }
                }
            }
            // The wait is done outside the lock, because the worker needs that lock to see the
            // null queue and exit.
            if (waitForWorker)
            {
                disposeHandle.WaitOne();
                cancelHandle.Dispose();
                syncQueueWaitHandle.Dispose();
                disposeHandle.Dispose();
            }
        }

        /// <summary>
        /// Release managed resources.
        /// </summary>
        public void Dispose()
        {
            // Call the disposer method as described in the IDisposable pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalization code: release unmanaged resources.
        /// </summary>
        ~IOManager()
        {
            // Call the disposer method as described in the IDisposable pattern.
            Dispose(false);
        }
    }
}
