/*
 * Stores a record's field value row, extending Field with the owning RecordID and a Disabled flag.
 * Record and FieldDefinition are ignored properties resolved through LazyLoader. Signatures and
 * AssociatedRecords are ignored collections, not stored with the row.
 */
using System.Collections.Generic;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Network.ObjectStreaming;

namespace zallaLia.Mobile.Core.Data.Records
{
    [IgnoreServerProperty("FieldDefinitionID")]
    public class RecordField : Field, IField, IComplexObjectChild, ISyncObject
    {
        [Indexed, ForeignKey(typeof(Record)), SyncForeignKey(typeof(Record))]
        public int RecordID { get; set; }

        public bool Disabled { get; set; }


        [Ignore]
        public Record Record
        {
            get { return LazyLoader.Getter<RecordField, Record>(this, model => (int?)model.RecordID); }
        }

		[Ignore, IgnoreIndexConvention]
		public IEnumerable<RecordFieldSignature> Signatures { get; set; }

        [Ignore]
        public RecordFieldDefinition FieldDefinition
        {
            // RecordFieldDefinitionID is not declared in this class; it is inherited. This lookup
            // therefore depends on that inherited column.
            get { return LazyLoader.Getter<RecordField, RecordFieldDefinition>(this, model => (int?)model.RecordFieldDefinitionID); }
        }

        /// <summary>
        /// Ignored as a column, so its value does not survive a save and reload through SQLite.
        /// </summary>
        [Ignore, ComplexSyncForeignKey(typeof(RecordFieldDefinition))]
        public string RecordFieldDefinitionSyncGuid { get; set; }

        [Ignore]
        public IEnumerable<RecordFieldAssociatedRecord> AssociatedRecords { get; set; }
    }
}
