/*
 * Runs queued actions one at a time in a loop that a subclass starts through StartThread and
 * carries out through ExecuteAction. Enqueue and Clear touch the queue under _lock, and RunLoop
 * takes actions out first in, first out. Start must come before anything else, because RunLoop
 * keeps going only while IsRunning is true. The loop ends through ForceStop, or through
 * StopWhenReady once the queue is empty. Errors from actions and from Stopped handlers go to the
 * Exception event and do not leave the loop.
 */
using System;
using System.Threading;

namespace zallaLia.Mobile.Core.Threading
{
    public abstract class BackgroundThreadQueueBase : IThreadQueue
    {
        private bool _stopWhenReady;
        /// <summary>
        /// Milliseconds an idle loop waits before it checks the queue count again.
        /// </summary>
        private const int QueuePauseTime = 100;
        private readonly object _lock = new object ();
        private readonly PageQueue<Action> _queue = new PageQueue<Action> ();

        protected abstract void StartThread ();

        protected abstract void ExecuteAction (Action action);

        public event ThreadQueueStoppedEvent Stopped;

        public event ThreadQueueException Exception;

        public void Start ()
        {
            // IsRunning is set before StartThread so that a RunLoop entered from the new thread
            // doesn't return at once; the next line also drops any StopWhenReady request left from
            // an earlier run.
            IsRunning = true;
            _stopWhenReady = false;
            StartThread ();
        }

        public void ForceStop ()
        {
            // This only clears the flag: the loop exits at its next check, and any actions still
            // queued stay in the queue.
            IsRunning = false;
        }

        protected void RunLoop ()
        {
            var stateChangeSignal = new AutoResetEvent (false);
            while (IsRunning) {
                int count;
                lock (_lock) {
                    count = _queue.Count;
                }
                if (count == 0) {
                    // If there's nothing on the queue, we're done running
                    if (_stopWhenReady) {
                        IsRunning = false;
                        break;
                    }

                    // Wait until an item is added to the queue before checking again (or use a timeout).
                    // Timeout will be hit first, and it will check whether the thread should still be running.
                    stateChangeSignal.WaitOne (QueuePauseTime);
                }
                else {
                    Action action;
                    lock (_lock) {
                        action = _queue.Dequeue ();
                    }
                    try {
                        if (IsRunning) {
                            ExecuteAction (action);
                        }
                        else {
                            // This is reached when ForceStop lands between Dequeue and the check;
                            // the action already taken off the queue is not run and is reported as
                            // an error instead.
                            throw new Exception ("Thread still trying to execute after being stopped.");
                        }
                    } catch (Exception e) {
                        // With no Exception subscriber the error is dropped and the loop goes on
                        // to the next action.
                        if (Exception != null) {
                            Exception (this, new ThreadQueueExceptionArgs (e, this));
                        }
                    }
                }
            }
            // Stopped is raised once each time the loop ends, whichever way it stopped.
            if (Stopped != null) {
                try {
                    // Let the caller know that this thread is now stopped.
                    Stopped (this, new ThreadQueueStoppedEventArgs (this));
                }
                catch (Exception ex) {
                    if (Exception != null) {
                        Exception (this, new ThreadQueueExceptionArgs (ex, this));
                    }
                }
            }
        }

        public void StopWhenReady ()
        {
            // The loop still runs every queued action, including ones added in the meantime, and
            // stops only when it finds the count at zero.
            _stopWhenReady = true;
        }

        public virtual void Enqueue (Action action)
        {
            if (action == null) {
                throw new ArgumentNullException ("action");
            }
            lock (_lock) {
                _queue.Enqueue (action);
            }
        }

        public bool IsRunning { get; private set; }

        public void Clear ()
        {
            lock (_lock) {
                _queue.Clear ();
            }
        }
    }
}
