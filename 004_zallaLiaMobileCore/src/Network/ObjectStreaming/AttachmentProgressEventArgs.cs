/*
 * Event data for one chunk written to an attachment file: the chunk's byte count, the expected
 * total size, the storage key and the attachment type.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class AttachmentProgressEventArgs : EventArgs
    {
        public long BytesRead { get; private set; }
        public long BytesTotal { get; private set; }
        public string StorageKey { get; private set; }
        public Type AttachmentType { get; private set; }

        public AttachmentProgressEventArgs(long bytesRead, long bytesTotal, string storageKey, Type attachmentType)
        {
            this.BytesRead = bytesRead;
            this.BytesTotal = bytesTotal;
            this.StorageKey = storageKey;
            AttachmentType = attachmentType;
        }
    }
}
