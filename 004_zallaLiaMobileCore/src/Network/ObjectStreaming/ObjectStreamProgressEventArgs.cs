/*
 * Event data holding two counts, completed and remaining, which are set once by the internal
 * constructor and are read-only afterwards.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class ObjectStreamProgressEventArgs : EventArgs
    {
        internal ObjectStreamProgressEventArgs(int completed, int remaining)
        {
            Completed = completed;
            Remaining = remaining;
        }

        public int Completed { get; private set; }
        public int Remaining { get; private set; }
    }
}
