/*
 * Models project steps as three linked synced SQLite tables. A StepDefinition belongs to a project
 * and names the record definition that fulfils it. Each StepLink ties a step definition to a row
 * record definition, and each StepAssociation ties a link to one row record and one step record.
 * Child rows store the integer IDs of their parents, and the Ignore-marked navigation properties
 * call the Getter extension on every read with a selector for that key. The collections that run
 * the other way are not columns and must be filled by the caller.
 */
using System.Collections.Generic;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.ProgressScheduleViews;
using zallaLia.Mobile.Core.Data.Records;
using SQLite;
using Sync = zallaLia.Mobile.Core.Data.Records.ISyncObject;

namespace zallaLia.Mobile.Core.Data.Steps
{
    [NeverDeletedRemotely]
    public class StepAssociation : IRecord, Sync
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof (StepLink))]
        [SyncForeignKey(typeof (StepLink))]
        [Indexed]
        public int StepLinkID { get; set; }

        [Ignore]
        public StepLink StepLink { get { return this.Getter<StepAssociation, StepLink>(sa => sa.StepLinkID); } }

        /// <summary>
        /// Both this column and StepRecordID point at Records.Record; only the Name given to
        /// SyncForeignKey differs between them.
        /// </summary>
        [ForeignKey(typeof (Records.Record))]
        [SyncForeignKey(typeof (Records.Record), Name = "RowRecord")]
        [Indexed]
        public int RowRecordID { get; set; }

        [Ignore]
        public Records.Record RowRecord { get { return this.Getter<StepAssociation, Records.Record>(sa => sa.RowRecordID); } }

        [ForeignKey(typeof (Records.Record))]
        [SyncForeignKey(typeof (Records.Record), Name = "StepRecord")]
        [Indexed]
        public int StepRecordID { get; set; }

        [Ignore]
        public Records.Record StepRecord { get { return this.Getter<StepAssociation, Records.Record>(sa => sa.StepRecordID); } }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }
    }


    [IgnoreServerProperty("StepBulkImportDefaults")]
    [IgnoreServerProperty("StepGroups")]
    [NeverDeletedRemotely]
    public class StepDefinition : IRecord, Sync
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }

        [ForeignKey(typeof (RecordDefinition))]
        [SyncForeignKey(typeof (RecordDefinition))]
        [Indexed]
        public int FulfillingRecordDefinitionID { get; set; }

        [Ignore]
        public RecordDefinition FulfillingRecordDefinition { get { return this.Getter<StepDefinition, RecordDefinition>(sd => sd.FulfillingRecordDefinitionID); } }

        /// <summary>
        /// Unlike the other ID columns in this file, ProjectID is marked SyncRoot and carries no
        /// ForeignKey or SyncForeignKey attribute. The Project property below still reads it
        /// through Getter.
        /// </summary>
        [SyncRoot]
        [Indexed]
        public int ProjectID { get; set; }

        [Ignore]
        public Local.Project Project { get { return this.Getter<StepDefinition, Local.Project>(sd => sd.ProjectID); } }

        /// <summary>
        /// MaxLength 36 fits a GUID in its standard hyphenated text form.
        /// </summary>
        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        [Ignore]
        public IEnumerable<StepLink> StepLinks { get; set; }
    }

    [NeverDeletedRemotely]
    public class StepLink : IRecord, Sync
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof (StepDefinition))]
        [SyncForeignKey(typeof(StepDefinition))]
        [Indexed]
        public int StepDefinitionID { get; set; }

        [Ignore]
        public StepDefinition StepDefinition { get { return this.Getter<StepLink, StepDefinition>(sl => sl.StepDefinitionID); } }

        [ForeignKey(typeof (RecordDefinition))]
        [SyncForeignKey(typeof(RecordDefinition))]
        [Indexed]
        public int RowRecordDefinitionID { get; set; }

        [Ignore]
        public RecordDefinition RowRecordDefinition { get { return this.Getter<StepLink, RecordDefinition>(sl => sl.RowRecordDefinitionID); } }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        [Ignore]
        public IEnumerable<StepAssociation> StepAssociations { get; set; }

        [Ignore]
        public IEnumerable<ProgressScheduleStepDefinition> ProgressScheduleStepDefinitions { get; set; }
    }
}
