/*
 * A join row that links a Record to a RecordField through indexed integer keys. Navigation
 * properties load both targets lazily. The row also carries a placeholder flag and the sync
 * identifiers.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class RecordFieldAssociatedRecord : IRecord, ISyncObject, IComplexObjectChild
    {
        [PrimaryKey, AutoIncrement]
        public int ID{ get; set; }

        [Indexed]
        [ForeignKey(typeof(Record), RequiresAccessor = false)]
		[SyncForeignKey(typeof(Record))]
        public int RecordID { get; set; }

        [Ignore]
        public Record Record
        {
            get
            {
                return LazyLoader.Getter<RecordFieldAssociatedRecord, Record>(this, (model) => model.RecordID);
            }
        }

        [Indexed]
        [ForeignKey(typeof(RecordField), RequiresAccessor = false)]
		[SyncForeignKey(typeof(RecordField))]
        public int RecordFieldID { get; set; }
        
        [Ignore]
        public RecordField RecordField
        {
            get
            {
				return LazyLoader.Getter<RecordFieldAssociatedRecord, RecordField>(this, (model) => model.RecordFieldID);
            }
        }


        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }

        [ClientSideOnly]
        public bool IsPlaceholder { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        
        /// <summary>
        /// This is not a column. It holds the related Record's sync GUID on the object only, next
        /// to the integer RecordID, which is stored.
        /// </summary>
        [Ignore, ComplexSyncForeignKey(typeof(Record))]
        public string RecordSyncGuid { get; set; }
    }
}
