using System;
using System.Threading;

namespace zallaLia.Mobile.Core.Threading
{
    /// <summary>
    /// Runs each action at once on the thread that enqueues it, so a fast producer waits for the
    /// work instead of piling it up. The loop still runs in the background, so StopWhenReady ends
    /// the queue and raises Stopped as the background queue does.
    /// </summary>
    public class SynchronousThreadQueue : BackgroundThreadQueueBase
    {
        protected override void StartThread()
        {
            new Thread(RunLoop) { IsBackground = true, Name = "SynchronousThreadQueue" }.Start();
        }

        protected override void ExecuteAction(Action action)
        {
            action();
        }

        public override void Enqueue(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            // Enqueued before Start (the sync queues its plan downloads first), it waits for the loop.
            if (!IsRunning)
            {
                base.Enqueue(action);
                return;
            }
            ExecuteAction(action);
        }
    }
}
