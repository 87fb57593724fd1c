/*
 * Event data for a sync failure: a message and the exception behind it.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class SyncErrorEventArgs : EventArgs
    {
        public string Message { get; set; }

        public Exception Exception { get; set; }
    }
}
