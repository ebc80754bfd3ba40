/*
 * Defines a template for hardware actions (pre-step, execute, post-step) and ContextIOCommand, a
 * queueable command that pairs an I/O action with one or more contexts. The command carries a
 * manual-reset WaitHandle that IOManager sets to release clients when the command is finished or
 * cancelled. It reports cancellation through its contexts' IOCancled flags and completion through
 * an optional UI-thread callback and the CommandComplete event.
 */
using System;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    public abstract class IIOHardwareAction
    {
        protected abstract void PreAction();
        protected abstract bool DoExecute();
        protected abstract void PostAction();
        /// <summary>
        /// Runs PreAction, DoExecute and PostAction in that order. There is no try/finally, so
        /// PostAction is skipped if DoExecute throws.
        /// </summary>
        internal bool Execute() 
        { 
            PreAction();
            bool result =DoExecute();
            PostAction();
            return result;
        }

    }
    public class ContextIOCommand : ICalCommand, IDisposable
    {
        IIOCommandAction myCommandAction;
        CalContext[] myContexts;
        /// <summary>
        /// Manual-reset, so once set it stays set for every client that waits on it.
        /// </summary>
        System.Threading.ManualResetEvent myWaitHandle = new System.Threading.ManualResetEvent(false);
        System.Threading.SendOrPostCallback callback;
        object callbackState;
        bool runAsync = false;
        public event EventHandler CommandComplete;
        /// <summary>
        /// All four constructors funnel into ConstructorOverload. The single-context forms wrap the
        /// context in a one-element array.
        /// </summary>
        public ContextIOCommand(IIOCommandAction commandParts, CalContext context)
        {
            ConstructorOverload(commandParts, new CalContext[] { context }, null, null);
        }
        public ContextIOCommand(IIOCommandAction commandParts, CalContext context, System.Threading.SendOrPostCallback callback, object callbackState)
        {
            ConstructorOverload(commandParts, new CalContext[] { context }, callback, callbackState);
        }
        public ContextIOCommand(IIOCommandAction commandParts, CalContext[] contexts)
        {
            ConstructorOverload(commandParts, contexts, null, null);
        }
        public ContextIOCommand(IIOCommandAction commandParts, CalContext[] contexts, System.Threading.SendOrPostCallback callback, object callbackState)
        {
            ConstructorOverload(commandParts, contexts, callback, callbackState);
        }
        /// <summary>
        /// Rejects a null or empty context list. commandParts must be non-null because its
        /// CommandType is read here. A CancelIO action is always marked to run asynchronously.
        /// </summary>
        void ConstructorOverload(IIOCommandAction commandParts, CalContext[] contexts, System.Threading.SendOrPostCallback callback, object callbackState)
        {
            if (contexts == null || contexts.Length == 0)
                throw new ArgumentNullException("contexts", "contexts is either null or empty");
            
            // Every command starts as a single command in its ordering position; callers can
            // change this through IsLastCommand.
            IsLastCommand = CalCommandOrderPosition.SingleCommand;
            myContexts = contexts;
            myCommandAction = commandParts;
            this.callback = callback;
            this.callbackState = callbackState;
            if (commandParts.CommandType == IOCommandTypes.CancelIO)
               {
                runAsync = true;
            }
        }

        public IIOCommandAction CommandAction
        {
            get { return myCommandAction; }
            set { myCommandAction = value; }
        }
        public CalContext[] Contexts
        {
            get { return myContexts; }
            set { myContexts = value; }
        }

        public CalCommandTypes CalCommandType { get {return  CalCommandTypes.IOContextCommand; } }

        public System.Threading.ManualResetEvent WaitHandle { get { return myWaitHandle; } }

        /// <summary>
        /// True as soon as any one of the command's contexts has been cancelled through
        /// IOManager.Cancel.
        /// </summary>
        public bool WasCancled { get { return myContexts.Any(context => context.IOCancled); } }

        public bool RunCallBackAsSend { get; set; }

        public bool RunAsync
        {
            get { return runAsync; }
            set { runAsync = value; }
        }
        public CalCommandOrderPosition IsLastCommand { get; set; }

        /// <summary>
        /// Runs the callback first, on the UI through CalUISync: sent and waited for when
        /// RunCallBackAsSend is true, posted otherwise. The CommandComplete event follows.
        /// </summary>
        public void OnCommandComplete()
        {
            if (callback != null)
            {
                if (RunCallBackAsSend)
                    CalAppPlatform.CalUISync.Instance.DoSendSync_(callback, callbackState);
                else
                    CalAppPlatform.CalUISync.Instance.DoPostAsync_(callback, callbackState);
            }
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a null invoke.
            EventHandler del = CommandComplete;
            if (!(del == null))
            {
                del(this, new EventArgs());
            }   
        }
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only an explicit Dispose releases the wait handle; the finalizer path only marks the
        /// object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    myWaitHandle.Dispose();
                }

                disposedValue = true;
            }
        }

        ~ContextIOCommand() {
          // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
          Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion


         
    }
}
