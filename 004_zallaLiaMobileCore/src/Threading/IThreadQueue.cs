/*
 * Declares an action queue that is started, reports through its own Stopped and Exception delegate
 * types, and can be stopped at once or when ready. Actions are added by Enqueue, whose action is
 * marked NotNull, and can be cleared. IsRunning exposes whether the queue is running.
 */
using System;
using zallaLia.Mobile.Core.Annotations;

namespace zallaLia.Mobile.Core.Threading
{
    public delegate void ThreadQueueStoppedEvent(object sender, ThreadQueueStoppedEventArgs args);

    public delegate void ThreadQueueException(object sender, ThreadQueueExceptionArgs args);

    public interface IThreadQueue
    {
        event ThreadQueueStoppedEvent Stopped;
        event ThreadQueueException Exception;
        void Start();
        void ForceStop();
        void StopWhenReady();
        void Enqueue([NotNull]Action action);
        bool IsRunning { get; }
        void Clear();
    }
}
