/*
 * Describes one field of a RecordDefinition as a SQLite row: its Name, FieldType,
 * multiple-selection flag, an OptionGroup link and an IndexKey. RecordDefinition and OptionGroup
 * resolve through LazyLoader from their IDs. The completion information, view and progress
 * schedule field collections are ignored and are left for other code to fill.
 */
using System;
using System.Collections.Generic;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.ProgressScheduleViews;

namespace zallaLia.Mobile.Core.Data.Records
{
    [IgnoreServerProperty("IsDeleted")]
    [IgnoreServerProperty("IsRequired")]
    public class RecordFieldDefinition : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, ForeignKey(typeof(RecordDefinition)), SyncForeignKey(typeof(RecordDefinition))]
        public int RecordDefinitionID { get; set; }

        public string Name { get; set; }

        public FieldType Type { get; set; }

        public bool AllowMultipleSelect { get; set; }

        /// <summary>
        /// An int, not an int?, so the OptionGroup getter always passes a value to LazyLoader, and
        /// that value is 0 when the property was never set.
        /// </summary>
        [IgnoreIndexConvention, SyncForeignKey(typeof(OptionGroup))]
        public int OptionGroupID { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Ignore]
        public OptionGroup OptionGroup
        {
            get { return LazyLoader.Getter<RecordFieldDefinition, OptionGroup>(this, model => (int?)model.OptionGroupID); }
        }

        [Ignore]
        public RecordDefinition RecordDefinition
        {
            get { return LazyLoader.Getter<RecordFieldDefinition, RecordDefinition>(this, model => (int?)model.RecordDefinitionID); }
        }

		public string IndexKey { get; set; }

        [Ignore]
        public IEnumerable<RecordDefinitionCompletionInformation> RecordDefinitionCompletionInformations { get; set; }

        [Ignore]
        public IEnumerable<RecordDefinitionView> RecordDefinitionViews { get; set; }

        [Ignore]
        public IEnumerable<ProgressScheduleRecordFieldDefinition> ProgressScheduleRecordFieldDefinitions { get; set; }
        [Indexed]
		public int SyncID { get; set; }
	}
}
