using System;
using System.ComponentModel;
using System.Threading;

namespace SolraBex.Startup.AsyncUtils
{
    /// <summary>
    /// Runs DoWork on a worker thread and reports how it ended (Completed, Cancelled or Failed) on
    /// the thread of the ISynchronizeInvoke it was given, usually a form.
    /// </summary>
    public abstract class AsyncOperation
    {
        private readonly ISynchronizeInvoke target;
        private readonly object sync = new object();
        private bool cancelRequested;
        private bool cancelAcknowledged;
        private bool finished;

        public event EventHandler Completed;
        public event EventHandler Cancelled;
        public event ThreadExceptionEventHandler Failed;

        protected AsyncOperation(ISynchronizeInvoke target)
        {
            this.target = target;
        }

        /// <summary>
        /// Set by CancelAndWait; DoWork polls it and answers with AcknowledgeCancel.
        /// </summary>
        protected bool CancelRequested
        {
            get { lock (sync) { return cancelRequested; } }
        }

        /// <summary>
        /// The work itself, run on the worker thread.
        /// </summary>
        protected abstract void DoWork();

        /// <summary>
        /// Starts DoWork on a worker thread and returns at once.
        /// </summary>
        public void Start()
        {
            new Thread(run).Start();
        }

        /// <summary>
        /// Asks for a cancel and blocks until DoWork has acknowledged it or ended.
        /// </summary>
        public void CancelAndWait()
        {
            lock (sync)
            {
                cancelRequested = true;
                while (!cancelAcknowledged && !finished)
                {
                    Monitor.Wait(sync);
                }
            }
        }

        protected void AcknowledgeCancel()
        {
            lock (sync)
            {
                cancelAcknowledged = true;
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Raises an event on the target's thread without waiting for it; a null delegate (an event
        /// with no handlers) does nothing.
        /// </summary>
        protected void FireAsync(Delegate dlg, params object[] pList)
        {
            if (dlg != null)
            {
                target.BeginInvoke(dlg, pList);
            }
        }

        private void run()
        {
            Exception failure = null;
            try
            {
                DoWork();
            }
            catch (Exception ex)
            {
                failure = ex;
            }

            bool cancelled;
            lock (sync)
            {
                finished = true;
                cancelled = cancelAcknowledged;
                Monitor.PulseAll(sync);
            }

            try
            {
                if (failure != null)
                    FireAsync(Failed, this, new ThreadExceptionEventArgs(failure));
                else if (cancelled)
                    FireAsync(Cancelled, this, EventArgs.Empty);
                else
                    FireAsync(Completed, this, EventArgs.Empty);
            }
            catch (InvalidOperationException)
            {
                // The target closed while the work ended (after a cancel) and takes no more events.
            }
        }
    }
}
