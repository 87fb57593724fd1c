/*
 * Event data carrying the object that was written. It is typed as object, so handlers have to cast
 * it.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class WriterObjectEventArgs:EventArgs
    {
        public WriterObjectEventArgs(object writtenObject)
        {
            Object = writtenObject;
        }

        public object Object { get; private set; }
    }
}
