/*
 * Exception that carries a snapshot of the sync objects still buffered when a session ends, with a
 * message that counts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class BufferingException : Exception
    {
        // expose the objects
        public IEnumerable<BufferedSyncObject> ObjectBuffer { get; private set; }

        public BufferingException (IEnumerable<BufferedSyncObject> objectBuffer)
        {
            // ToList copies the sequence once, so the count stays fixed if the source buffer later
            // changes; a null argument throws from ToList.
            ObjectBuffer = objectBuffer.ToList ();
        }

        public override string Message
        {
            get
            {
                var count = ObjectBuffer.Count();

                // give a customised message rather than just the type name
                return string.Format("Unable to end sync session - {0} object{1} still buffered!",
                                     count, count == 1 ? "" : "s");
            }
        }
    }
}
