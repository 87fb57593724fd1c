using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    // A BufferedSyncObject stores sync objects until their relations are resolved
    // as new SyncObjects are processed
    public class BufferedSyncObject
    {

        // The SyncGuid
        public string SyncGuid { get; private set; }

        // The type of this buffered sync object, passed from TypeMap
        public Type SyncType { get; private set; }

        // The properties of the constructed object passed from TypeMap
        public Dictionary<string, PropertyInfo> PropertyInfo { get; private set; }

        // The transaction ID for this object, stored from the SyncObject
        public int TransactionID { get; set; }

        // A list of unresolved relations, stored from the SyncObject
        public List<SyncObjectRelation> UnresolvedRelations { get; private set; }

        /// <summary>
        /// Starts with no unresolved relations. The caller adds them as relations are read and
        /// removes them as they resolve.
        /// </summary>
        public BufferedSyncObject(Type syncType, string syncGuid, Dictionary<string, PropertyInfo> propertyInfo, int transactionID)
        {
            this.SyncGuid = syncGuid;
            this.PropertyInfo = propertyInfo;
            this.TransactionID = transactionID;
            SyncType = syncType;


            UnresolvedRelations = new List<SyncObjectRelation>();
        }

        /// <summary>
        /// Gives type name and guid, for example in logs.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", SyncType.Name, SyncGuid);
        }

    }
}
