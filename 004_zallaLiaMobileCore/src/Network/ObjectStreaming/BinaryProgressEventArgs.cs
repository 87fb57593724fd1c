/*
 * Progress event data giving the bytes read so far and the total expected for the object stored
 * under a storage key.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class BinaryProgressEventArgs : EventArgs
    {
        public string StorageKey { get; private set; }
        public long BytesRead { get; private set; }
        public long BytesTotal { get; private set; }

        /// <summary>
        /// The argument order differs from the property order: the two counts come first and the
        /// storage key comes last.
        /// </summary>
        public BinaryProgressEventArgs(long bytesRead, long bytesTotal, string storageKey)
        {
            BytesRead = bytesRead;
            BytesTotal = bytesTotal;
            StorageKey = storageKey;
        }
    }
}
