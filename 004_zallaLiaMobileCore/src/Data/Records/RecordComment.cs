/*
 * Stores and syncs a comment on a record: its text, the time it was added and the author's user
 * ID, linked to its record by RecordID.
 */
using System;
using zallaLia.Mobile.Core.Data.Local;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Records
{
    [IgnoreServerProperty("ContextID")]
    public class RecordComment : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Comments { get; set; }
        public DateTime AddedAt { get; set; }
        [Indexed]
        public int UserID { get; set; }

        [IgnoreIndexConvention, SyncForeignKey(typeof(Record))]
        public int RecordID { get; set; }
        [Indexed, MaxLength(SyncObjectConsts.RECORD_GUID_LENGTH)]
        public string SyncGuid { get; set; }
        [Indexed]
        public int SyncID { get; set; }
    }
}
