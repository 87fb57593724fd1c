/*
 * Event data holding a single object count, which is fixed at construction because the constructor
 * is internal.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class ObjectStreamStartedEventArgs : EventArgs
    {
        internal ObjectStreamStartedEventArgs(int objectCount)
        {
            ObjectCount = objectCount;
        }

        public int ObjectCount { get; private set; }
    }
}
