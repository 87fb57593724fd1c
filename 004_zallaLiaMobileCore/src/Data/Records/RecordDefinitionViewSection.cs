/*
 * Stores one titled section of a RecordDefinitionView as a SQLite row, positioned by SortOrder,
 * and resolves the parent view lazily from RecordDefinitionViewID. Fields is an ignored
 * collection: it is not stored with the row and stays null until other code assigns it.
 */
using System.Collections.Generic;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.Records
{
    [IgnoreServerProperty("ViewID")]
    public class RecordDefinitionViewSection : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, ForeignKey(typeof (RecordDefinitionView))]
		[SyncForeignKey(typeof(RecordDefinitionView))]
        public int RecordDefinitionViewID { get; set; }

        [Ignore]
        public RecordDefinitionView RecordDefinitionView
        {
            get { return LazyLoader.Getter<RecordDefinitionViewSection, RecordDefinitionView>(this, model => (int?) model.RecordDefinitionViewID); }
        }

        public string Title { get; set; }
        public int SortOrder { get; set; }

        [Ignore]
        public IEnumerable<RecordDefinitionViewSectionField> Fields { get; set; }

        [Indexed]
		public int SyncID { get; set; }
        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
    }
}
