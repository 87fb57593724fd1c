/*
 * Data carriers for one synced object: record name, sync GUID, transaction and object IDs, string
 * key/value data, relations named by record name and GUID, and a deletion flag.
 */
using System;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Network
{
    public class SyncObject
    {
        public string RecordName { get; set; }
        public Guid SyncGuid { get; set; }
        public int TransactionID { get; set; }
        public int ObjectID { get; set; }
        public Dictionary<string, string> Data { get; set; }
        public IEnumerable<SyncObjectRelation> Relations { get; set; }
        public bool IsDeletion { get; set; }
    }

    public class SyncObjectRelation
    {
        public string RecordName { get; set; }
        public Guid SyncGuid { get; set; }
        public string RelationName { get; set; }
    }
}
