/*
 * Adds one RecordFieldDefinition to a RecordDefinitionView at position SortOrder as a SQLite row.
 * Only the field definition has a lazily resolved property. The view is reachable only through its
 * indexed RecordDefinitionViewID.
 */
using SQLite;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.Records
{
	[IgnoreServerProperty("ViewID")]
    [IgnoreServerProperty("FieldID")]
    public class RecordDefinitionViewOtherField : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int SortOrder { get; set; }

        [Indexed]
        [ForeignKey(typeof(RecordDefinitionView))]
        [SyncForeignKey(typeof(RecordDefinitionView))]
        public int RecordDefinitionViewID { get; set; }

        /// <summary>
        /// Has IgnoreIndexConvention and no Indexed attribute, so unlike RecordDefinitionViewID
        /// this column declares no index here.
        /// </summary>
        [SyncForeignKey(typeof(RecordFieldDefinition))]
		[IgnoreIndexConvention]
        public int RecordFieldDefinitionID { get; set; }

        [Ignore]
        public RecordFieldDefinition RecordFieldDefinition
        {
            get { return LazyLoader.Getter<RecordDefinitionViewOtherField, RecordFieldDefinition>(this, model => (int?)model.RecordFieldDefinitionID); }
        }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
        [Indexed]
		public int SyncID { get; set; }
    }
}
