/*
 * Runs decoded app actions on a single background worker thread in queue order, dispatching each
 * one to the agent named by its Agent value. Callers reach the shared instance through Instance
 * and hand actions to EnqueueSyncCommand, which runs actions flagged Async at once on the calling
 * thread. The worker, the enqueue path and ClearIO_Context all touch the queue under one lock.
 * Before sleeping, the worker also waits on a cancel event that is reset while a clear runs. When
 * an executed action has a completion callback, that callback is invoked; actions removed by a
 * clear or by a failure get their callback with null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CalAppPlatform;
using Cal.CalIO;
using Cal.CalDB;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public sealed class AppActionQueue
    {
        private static AppActionQueue _IOManager;
        private static object singletonLock = new object();
        private Thread syncWorker;
        /// <summary>
        /// Auto-reset, so a Set made while the worker is busy stays signalled and the next idle
        /// wait returns at once instead of missing the new item.
        /// </summary>
        private EventWaitHandle syncQueueWaitHandle = new AutoResetEvent(false);
        private Queue<IAppAction> syncCommandQueue = new Queue<IAppAction>();
        private object locker = new object();
        /// <summary>
        /// Starts signalled; ClearIO_Context resets it only for the duration of a clear.
        /// </summary>
        private ManualResetEvent cancelHandle = new ManualResetEvent(true);

        private AppActionQueue()
        {
            syncWorker = new Thread(this.SyncWork);
            syncWorker.IsBackground = true;
            syncWorker.SetApartmentState(ApartmentState.MTA);
            syncWorker.Name = "AppActionQueue";
            syncWorker.Start();
        }

        public static AppActionQueue Instance
        {
            get
            {
                // Double-checked creation: the lock is taken only while no instance exists yet,
                // and creating it starts the worker thread.
                if (_IOManager == null)
                {
                    lock (singletonLock)
                    {
                        if (_IOManager == null)
                        {
                            _IOManager = new AppActionQueue();
                        }
                    }
                }
                return _IOManager;
            }
        }

        public object SyncRoot { get { return locker; } }

        public void EnqueueSyncCommand(IAppAction newCommand)
        {
            bool enqueue = false;
            lock (locker)
            {
                // The lock is held while an Async action executes, so the worker cannot dequeue
                // anything until that action returns.
                if (newCommand.Async)
                {
                    ExecuteCommand(newCommand);
                }
                else
                {
                    enqueue = true;
                    syncCommandQueue.Enqueue(newCommand);
                }
            }

            if (enqueue)
            {
                syncQueueWaitHandle.Set();
            }
        }

        public void ClearIO_Context(CalContext context)
        {
            lock (locker)
            {
                cancelHandle.Reset();

                Queue<IAppAction> newQueue = new Queue<IAppAction>();
                IAppAction tmpAction;
                bool syncWork = false;
                // Example: with queued actions A(ctx1), B(ctx2), C(ctx1), clearing ctx2 keeps A
                // and drops B and C. Once a match is found, every later action is dropped whatever
                // its context, and each dropped action gets its callback with null.
                while (syncCommandQueue.Count > 0)
                {
                    tmpAction = syncCommandQueue.Dequeue();
                    if (tmpAction != null)
                    {
                        if (tmpAction.IO_Context == context)
                        {
                            syncWork = true;
                        }
                        if (!syncWork)
                        {
                            newQueue.Enqueue(tmpAction);
                        }
                        else if (tmpAction.CompletedCallback != null)
                        {
                            tmpAction.CompletedCallback(null);
                        }
                    }
                }
                syncCommandQueue = newQueue;
                cancelHandle.Set();
            }
        }

        void SyncWork()
        {
            while (true)
            {
                IAppAction nextCommand = null;
                lock (locker)
                {
                    if (syncCommandQueue.Count > 0)
                    {
                        nextCommand = syncCommandQueue.Dequeue();
                        if (nextCommand == null)
                        {
                            // A null item in the queue ends the loop and so stops the worker for
                            // good.
                            break;
                        }
                    }
                }

                if (nextCommand != null)
                {
                    ExecuteCommand(nextCommand);
                }
                else
                {
                    // When idle, the worker first waits out any clear in progress, then sleeps
                    // until the next enqueue signal.
                    cancelHandle.WaitOne();
                    syncQueueWaitHandle.WaitOne();
                }
            }
        }

        private void ExecuteCommand(IAppAction nextCommand)
        {
            try
            {
                bool processAction = true;
                bool workFlowResult = true;

                if (nextCommand.Container != null)
                {
                    // An action whose container was already cancelled is skipped, but its callback
                    // still runs in finally.
                    processAction = !nextCommand.Container.IsCancled;
                }

                if (processAction)
                {
                    switch (nextCommand.Agent)
                    {
                        case ActionAgents.DATASET:
                            DatasetActionAgent.ExecuteDataSetCommand(nextCommand);
                            break;
                        case ActionAgents.LINK:
                            LinkActionAgent.ExecuteLinkCommand(nextCommand);
                            break;
                        case ActionAgents.METER:
                            MeterActionAgent.ExecuteMeterCommand(nextCommand);
                            break;
                        case ActionAgents.DISPLAYACTION:
                            // Only display actions report a result; every other agent leaves
                            // workFlowResult true.
                            workFlowResult = DisplayActionAgent.ExecuteDisplayCommand(nextCommand);
                            break;
                        case ActionAgents.SOURCE:
                            SourceActionAgent.ExecuteSourceCommand(nextCommand);
                            break;
                        case ActionAgents.WORKFLOW:
                            WorkflowActionAgent.ExecuteWorkflowCommand(nextCommand);
                            break;
                        case ActionAgents.OPTIONS:
                            OptionsActionAgent.ExecuteOptionsCommand(nextCommand);
                            break;
                        case ActionAgents.APPLICATION_SHELL:
                            ApplicationShellAgent.ExecuteApplicationShellCommand(nextCommand);
                            break;
                    }

                    if (nextCommand.Container != null && !nextCommand.Container.IsCancled)
                    {
                        // A false display result cancels the container, so later actions sharing
                        // it are skipped.
                        nextCommand.Container.IsCancled = !workFlowResult;
                    }
                }
            }
            catch (Exception e)
            {
                lock (locker)
                {
                    // On any failure the whole pending queue is drained, not only actions from the
                    // same context or container, and each dropped action's callback gets null.
                    while (syncCommandQueue.Count > 0)
                    {
                        IAppAction dropped = syncCommandQueue.Dequeue();
                        if (dropped != null && dropped.CompletedCallback != null)
                        {
                            dropped.CompletedCallback(null);
                        }
                    }
                }
                if (nextCommand != null && nextCommand.Container != null)
                {
                    nextCommand.Container.IsCancled = true;
                }

                // The exception is rethrown, wrapped, inside a delegate posted through CalUISync,
                // so the error surfaces there while the worker thread keeps running.
                CalUISync.Instance.DoPostAsync_(delegate(object blank)
                {
                    throw new Exception("Error on app action execution", e);
                });
            }
            finally
            {
                // Runs on success, skip and failure alike. An action whose callback was taken with
                // CopyAndClearCallback has none here.
                if (nextCommand.CompletedCallback != null)
                {
                    nextCommand.CompletedCallback(null);
                }
            }
        }
    }
}
