/*
 * Event data for a finished attachment download: the storage key it was saved under and its
 * attachment type, both fixed at construction.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class AttachmentDownloadedEventArgs : EventArgs
    {
        public string StorageKey { get; private set; }
        public Type AttachmentType { get; private set; }

        public AttachmentDownloadedEventArgs(string storageKey, Type attachmentType)
        {
            StorageKey = storageKey;
            AttachmentType = attachmentType;
        }
    }
}
