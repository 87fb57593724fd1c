/*
 * Links two Records as a SQLite row, from LinkedFromRecordID to LinkedToRecordID. Both ends
 * resolve lazily and carry separate SyncForeignKey names.
 */
using SQLite;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.Records
{
	public class RecordLink : IRecord, ISyncObject
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[Indexed, ForeignKey(typeof(Record)), SyncForeignKey(typeof(Record), Name = "LinkedFromRecord")]
        public int LinkedFromRecordID { get; set; }

        [Ignore]
		public Record LinkedFromRecord
		{
			get { return LazyLoader.Getter<RecordLink, Record>(this, model => (int?)model.LinkedFromRecordID); }
		}

		[Indexed, ForeignKey(typeof(Record)), SyncForeignKey(typeof(Record), Name = "LinkedToRecord")]
        public int LinkedToRecordID { get; set; }
		[Indexed]
		public int SyncID { get; set; }

		[Ignore]
        public Record LinkedToRecord
		{
			get { return LazyLoader.Getter<RecordLink, Record>(this, model => (int?)model.LinkedToRecordID); }
		}

		[Indexed, MaxLength(36)]
		public string SyncGuid { get; set; }

		/// <summary>
		/// Compares the given record's ID only with LinkedFromRecord. On a link from 5 to 9, record
		/// 5 gives record 9, while any other ID, even one matching neither end, gives
		/// LinkedFromRecord. The record argument must not be null.
		/// </summary>
		public Record GetOtherRecord(Record record)
		{
			if (LinkedFromRecord.ID == record.ID)
				return LinkedToRecord;
			return LinkedFromRecord;
		}
	}
}
