/*
 * Wraps an exception thrown while writing a sync object. It keeps the SyncObject for handlers and
 * builds a message from the record name, GUID, transaction number and the inner exception's type
 * and message.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class ObjectWriterException : Exception
    {
        public SyncObject SyncObject { get; private set; }

        public ObjectWriterException(SyncObject syncObject, Exception innerException) : base(GetMessage(syncObject, innerException), innerException)
        {
            SyncObject = syncObject;
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before this instance is ready.
        /// </summary>
        private static string GetMessage(SyncObject syncObject, Exception innerException)
        {
            return $"Error writing {syncObject.RecordName} with GUID {syncObject.SyncGuid} (txn #{syncObject.TransactionID}): {innerException.GetType().Name}: {innerException.Message}";
        }
    }
}
