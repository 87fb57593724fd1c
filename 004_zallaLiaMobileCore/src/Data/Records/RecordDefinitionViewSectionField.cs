/*
 * Places one RecordFieldDefinition inside a RecordDefinitionViewSection at position SortOrder as a
 * SQLite row. The section and the field definition are ignored properties, each resolved through
 * LazyLoader from its stored integer ID on every read. The class holds no backing field for either
 * object.
 */
using SQLite;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.Records
{
    [IgnoreServerProperty("SectionID")]
    [IgnoreServerProperty("FieldID")]
    public class RecordDefinitionViewSectionField : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, ForeignKey(typeof(RecordDefinitionViewSection))]
        [SyncForeignKey(typeof(RecordDefinitionViewSection))]
        public int RecordDefinitionViewSectionID { get; set; }

        [Ignore]
        public RecordDefinitionViewSection RecordDefinitionViewSection
        {
            get { return LazyLoader.Getter<RecordDefinitionViewSectionField, RecordDefinitionViewSection>(this, model => (int?) model.RecordDefinitionViewSectionID); }
        }

        /// <summary>
        /// Unlike the section ID, this key sets RequiresAccessor = false and opts out of the index
        /// convention. It still has a RecordFieldDefinition property below that resolves it.
        /// </summary>
        [ForeignKey(typeof(RecordFieldDefinition), RequiresAccessor = false)]
        [SyncForeignKey(typeof(RecordFieldDefinition))]
        [IgnoreIndexConvention]
        public int RecordFieldDefinitionID { get; set; }

        [Ignore]
        public RecordFieldDefinition RecordFieldDefinition
        {
            get { return LazyLoader.Getter<RecordDefinitionViewSectionField, RecordFieldDefinition>(this, model => (int?) model.RecordFieldDefinitionID); }
        }

        public int SortOrder { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
    }
}
