/*
 * Describes how records of one definition are presented. Field definitions supply the title,
 * summary and status, and optional fields supply the planned and actual start and finish dates.
 * Closed statuses, extra fields and sections are kept in collections. Each field reference is an
 * indexed foreign key paired with a lazy getter.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Records
{
    [NeverDeletedRemotely]
    public class RecordDefinitionView : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// This is the owning definition. It is both a local ForeignKey and a SyncForeignKey, and
        /// it is indexed.
        /// </summary>
        [ForeignKey(typeof(RecordDefinition)), SyncForeignKey(typeof(RecordDefinition)), Indexed]
        public int RecordDefinitionID { get; set; }
        [Ignore]
        public RecordDefinition RecordDefinition { get { return LazyLoader.Getter<RecordDefinitionView, RecordDefinition>(this, rdv => rdv.RecordDefinitionID); } }

        /// <summary>
        /// The four date field keys are nullable, so a view may leave out any of them.
        /// </summary>
        [ForeignKey(typeof(RecordFieldDefinition)), SyncForeignKey(typeof(RecordFieldDefinition), Name = "PlannedStartDateField"), Indexed]
        public int? PlannedStartDateFieldID { get; set; }
        [Ignore]
        public RecordFieldDefinition PlannedStartDateField { get { return LazyLoader.Getter<RecordDefinitionView, RecordFieldDefinition>(this, rdv => rdv.PlannedStartDateFieldID); } }
        
        [ForeignKey(typeof(RecordFieldDefinition)), SyncForeignKey(typeof(RecordFieldDefinition), Name = "PlannedFinishDateField"), Indexed]
        public int? PlannedFinishDateFieldID { get; set; }
        [Ignore]
        public RecordFieldDefinition PlannedFinishDateField { get { return LazyLoader.Getter<RecordDefinitionView, RecordFieldDefinition>(this, rdv => rdv.PlannedFinishDateFieldID); } }
        
        [ForeignKey(typeof(RecordFieldDefinition)), SyncForeignKey(typeof(RecordFieldDefinition), Name = "ActualStartDateField"), Indexed]
        public int? ActualStartDateFieldID { get; set; }
        [Ignore]
        public RecordFieldDefinition ActualStartDateField { get { return LazyLoader.Getter<RecordDefinitionView, RecordFieldDefinition>(this, rdv => rdv.ActualStartDateFieldID); } }
        
        [ForeignKey(typeof(RecordFieldDefinition)), SyncForeignKey(typeof(RecordFieldDefinition), Name = "ActualFinishDateField"), Indexed]
        public int? ActualFinishDateFieldID { get; set; }
        [Ignore]
        public RecordFieldDefinition ActualFinishDateField { get { return LazyLoader.Getter<RecordDefinitionView, RecordFieldDefinition>(this, rdv => rdv.ActualFinishDateFieldID); } }
        
        /// <summary>
        /// Seven keys point at RecordFieldDefinition, so each SyncForeignKey gives its own Name to
        /// tell them apart. Title, summary and status are not nullable, so they hold 0 when unset.
        /// </summary>
        [ForeignKey(typeof(RecordFieldDefinition)), SyncForeignKey(typeof(RecordFieldDefinition), Name = "TitleField"), Indexed]
        public int TitleFieldID { get; set; }
        [Ignore]
        public RecordFieldDefinition TitleField { get { return LazyLoader.Getter<RecordDefinitionView, RecordFieldDefinition>(this, rdv => rdv.TitleFieldID); } }
        
        [ForeignKey(typeof(RecordFieldDefinition)), SyncForeignKey(typeof(RecordFieldDefinition), Name = "SummaryField"), Indexed]
        public int SummaryFieldID { get; set; }
        [Ignore]
        public RecordFieldDefinition SummaryField { get { return LazyLoader.Getter<RecordDefinitionView, RecordFieldDefinition>(this, rdv => rdv.SummaryFieldID); } }
        
        [ForeignKey(typeof(RecordFieldDefinition)), SyncForeignKey(typeof(RecordFieldDefinition), Name = "StatusField"), Indexed]
        public int StatusFieldID { get; set; }
        [Ignore]
        public RecordFieldDefinition StatusField { get { return LazyLoader.Getter<RecordDefinitionView, RecordFieldDefinition>(this, rdv => rdv.StatusFieldID); } }

        /// <summary>
        /// ClosedStatuses, OtherFields and ViewSections are marked Ignore, so they are not stored
        /// in this table and stay null until assigned.
        /// </summary>
        [Ignore]
        public IEnumerable<RecordDefinitionViewClosedStatus> ClosedStatuses { get; set; }

        [Ignore]
        public IEnumerable<RecordDefinitionViewOtherField> OtherFields { get; set; }

        [Ignore]
        public IEnumerable<RecordDefinitionViewSection> ViewSections { get; set; }

        /// <summary>
        /// SyncGuid is indexed and capped at SyncObjectConsts.RECORD_GUID_LENGTH, like the other
        /// records here.
        /// </summary>
        [Indexed, MaxLength(SyncObjectConsts.RECORD_GUID_LENGTH)]
        public string SyncGuid { get; set; }
        [Indexed]
        public int SyncID { get; set; }
    }
}
