/*
 * Carries the exception that ended ObjectStream processing, and is passed to handlers of its Error
 * event.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class ObjectStreamErrorArgs : EventArgs
    {
        internal ObjectStreamErrorArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
