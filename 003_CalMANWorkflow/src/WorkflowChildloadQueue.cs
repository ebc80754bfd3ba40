using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Restores report pages one at a time on a background thread. Work starts only after
    /// StartQueue, and LoadPageNow can jump a page ahead of the queue.
    /// </summary>
    public class WorkflowChildloadQueue : IDisposable
    {
        private Thread syncWorker = null;
        private EventWaitHandle syncQueueWaitHandle = new AutoResetEvent(false);
        private Queue<DataHistoryReportPageBase> syncCommandQueue = new Queue<DataHistoryReportPageBase>();
        private readonly object SyncRoot = new object();

        /// <summary>
        /// This starts set, meaning not cancelled. LoadPageNow resets it so an idle worker waits
        /// while a page is restored on the caller's thread.
        /// </summary>
        private ManualResetEvent cancelHandle = new ManualResetEvent(true);
        private ManualResetEvent startHandle = new ManualResetEvent(false);
        private ManualResetEvent disposeHandle = new ManualResetEvent(false);

        private bool _ItemRestoreInProgress = false;
        ChildWindowSaved _ChildInRestore;
        DataHistoryReportPageBase _PageInRestore;

        /// <summary>
        /// Locking object to ensure that restores aren't done at the same time as Users Saving layouts.
        /// </summary>
        private object restoreStateLocker = new object();

        protected bool disposedValue = false;

        public WorkflowChildloadQueue(string parentType)
        {            
            syncWorker = new Thread(SyncWork);
            syncWorker.IsBackground = true;
            syncWorker.SetApartmentState(ApartmentState.MTA);
            syncWorker.Name = parentType + " ChildLoadQueue";
            syncWorker.Start();
        }

        public void StartQueue()
        {
            startHandle.Set();
        }

        public void QueueLoadItem(DataHistoryReportPageBase newCommand)
        {

            lock (SyncRoot)
            {
                syncCommandQueue.Enqueue(newCommand);
            }

            syncQueueWaitHandle.Set();
        }

        private void SyncWork()
        {
            // Nothing is processed until StartQueue or Dispose sets startHandle. Queued items
            // simply build up until then.
            startHandle.WaitOne();


            // Dispose sets the queue to null, which ends this loop and lets disposeHandle release
            // the waiting Dispose.
            while (syncCommandQueue != null)
            {
                DataHistoryReportPageBase newCommand = null;

                lock (SyncRoot)
                {
                    if (syncCommandQueue.Count > 0)
                    {
                        newCommand = syncCommandQueue.Dequeue();
                        if (newCommand == null)
                        {
                            // A queued null makes the worker leave without setting disposeHandle,
                            // so a later Dispose(true) would wait on it forever.
                            return; // exit point: not dequeued because it was null... may or may not be newly queued
                        }
                    }
                }

                // Process commands from the queue
                if (newCommand != null)
                {
                    RestoreItem(newCommand);
                }
                else
                {
                    cancelHandle.WaitOne();

                    // Wait for new commands to be queued
                    syncQueueWaitHandle.WaitOne();

                    // As soon as it receives a new command, loop around to process it
                }
            }

            disposeHandle.Set();
        }

        /// <summary>
        /// Cancels loading all queued up pages and loads the selected page.  Should only be called from the
        /// UI thread
        /// </summary>
        /// <param name="pageToLoad"></param>
        /// <remarks>Calls <see cref="RestoreItem(DataHistoryReportPageBase)"/></remarks>
        public void LoadPageNow(DataHistoryReportPageBase pageToLoad)
        {
            lock (SyncRoot)
            {
                cancelHandle.Reset();

                // Remove this page from the queue
                Queue<DataHistoryReportPageBase> updatedQueue = new Queue<DataHistoryReportPageBase>(); 
                // The queue is rebuilt without pageToLoad and without null entries, so the page is
                // not restored twice.
                while (syncCommandQueue.Count > 0)
                {
                    var page = syncCommandQueue.Dequeue();
                    if (page != null)
                    {
                        if ((object)page != pageToLoad)
                        {
                            updatedQueue.Enqueue(page);
                        }
                    }
                }
                syncCommandQueue = updatedQueue;

                // restore the page
                RestoreItem(pageToLoad);

                cancelHandle.Set();
            }
        }

        private void RestoreItem(DataHistoryReportPageBase page)
        {
            try
            {
                // The check is repeated inside the lock because Dispose or another restore may
                // change the state between the two checks.
                if (page.ChildsToRestore != null && !disposedValue)
                {
                    // All reads and writes of the ChildsToRestore list should be locked
                    lock (page.ChildsToRestore)
                    {
                        if (page.ChildsToRestore != null && !disposedValue)
                        {
                            ChildWindowSaved[] restoredChilds = new ChildWindowSaved[0];

                            // All reads and writes of the items in restore should be locked
                            lock (restoreStateLocker)
                            {
                                page.DoLocalInit();

                                if (page.ChildsToRestore.Count > 0)
                                {
                                    // Children are copied before the list is cleared, so
                                    // AddChartsRange gets them outside restoreStateLocker.
                                    restoredChilds = page.ChildsToRestore.ToArray();
                                    _ItemRestoreInProgress = true;
                                    _PageInRestore = page;
                                }


                                // Remove this page from the queue
                                page.ChildsToRestore.Clear();
                                page.QueuedItemRestored();
                            }
                            page.AddChartsRange(restoredChilds);
                        }
                    }
                }

            }

            catch (Exception)
            {
                throw;
            }
        }

        public bool ItemRestoreInProgress { get { return _ItemRestoreInProgress; } }
        /// <summary>
        /// This leaves restoreStateLocker held. Every call must be paired with ThawRestore on the
        /// same thread, or restores and Dispose block.
        /// </summary>
        public void FreezeRestoreAndCheckState(out DataHistoryReportPageBase currentPage, out ChildWindowSaved loadItem)
        {
            System.Threading.Monitor.Enter(restoreStateLocker);
            currentPage = _PageInRestore;
            loadItem = _ChildInRestore;
        }
        public void ThawRestore()
        {
            System.Threading.Monitor.Exit(restoreStateLocker);
        }


        #region IDisposable Support
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// this is necessary to properly dispose this object that has a multithreaded queue that is waiting to continue processesing more values
        /// Setting the various EvntWaitHandles and clearing the Collection Cancels this objects processor.  Pressumabely this has to happen
        /// before the parent of this object disposes.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The lock order is restoreStateLocker, then SyncRoot. A worker holding SyncRoot never
            // takes restoreStateLocker, so this order avoids a deadlock.
            bool waitForWorker = false;
            lock (restoreStateLocker)
            {
                lock (SyncRoot)
                {
                    cancelHandle.Reset();

                    if (!disposedValue)
                    {
                        disposedValue = true;

                        if (syncCommandQueue != null)
                        {
                            syncCommandQueue.Clear();
                            syncCommandQueue = null;
                        }

                        if (disposing)
                        {
                            // All handles are set so the worker wakes from any wait, sees the null
                            // queue, and signals disposeHandle before the handles are disposed.
                            syncQueueWaitHandle.Set();
                            startHandle.Set();
                            cancelHandle.Set();
                            waitForWorker = true;
                        }
                    }

                }
            }

            if (waitForWorker)
            {
                disposeHandle.WaitOne();

                cancelHandle.Dispose();
                startHandle.Dispose();
                syncQueueWaitHandle.Dispose();
                disposeHandle.Dispose();
            }
        }

        // This code added to correctly implement the disposable pattern.
        ~WorkflowChildloadQueue()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion
    }
}
