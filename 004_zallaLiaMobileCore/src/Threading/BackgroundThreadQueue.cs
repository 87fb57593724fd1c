using System;
using System.Threading;

namespace zallaLia.Mobile.Core.Threading
{
    /// <summary>
    /// Runs the queued actions one by one on its own background thread.
    /// </summary>
    public class BackgroundThreadQueue : BackgroundThreadQueueBase
    {
        protected override void StartThread()
        {
            new Thread(RunLoop) { IsBackground = true, Name = "BackgroundThreadQueue" }.Start();
        }

        protected override void ExecuteAction(Action action)
        {
            action();
        }
    }
}
