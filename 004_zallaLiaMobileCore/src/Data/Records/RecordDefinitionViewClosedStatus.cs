/*
 * Links a RecordDefinitionView, through ViewID, to an OptionGroupValue in a SQLite row. Both IDs
 * are indexed and marked with SyncForeignKey. Each ID has an ignored property that resolves the
 * related object through LazyLoader from the stored ID, so reading View or OptionGroupValue goes
 * through that loader rather than a column.
 */
using SQLite;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class RecordDefinitionViewClosedStatus : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, SyncForeignKey(typeof(RecordDefinitionView))]
        public int ViewID { get; set; }

        [Ignore]
        public RecordDefinitionView View
        {
            get { return LazyLoader.Getter<RecordDefinitionViewClosedStatus, RecordDefinitionView>(this, model => (int?)model.ViewID); }
        }

        [Indexed, SyncForeignKey(typeof(OptionGroupValue))]
        public int OptionGroupValueID { get; set; }

        [Ignore]
        public OptionGroupValue OptionGroupValue
        {
            get { return LazyLoader.Getter<RecordDefinitionViewClosedStatus, OptionGroupValue>(this, model => (int?)model.OptionGroupValueID); }
        }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
        [Indexed]
		public int SyncID { get; set; }

    }
}
