/*
 * Maps a project's workflow as a SQLite row: its name, button text and plan flag, plus keys to its
 * active version and record definition that are read back as objects through LazyLoader.Getter.
 * Versions and Roles are not stored and stay null until assigned.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    /// <summary>
    /// RootRecordDefinitionID has no property on this class and is named in IgnoreServerProperty.
    /// </summary>
    [IgnoreServerProperty("RootRecordDefinitionID"), NeverDeletedRemotely]
    public class Workflow : IRecord, ISyncObject
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[ForeignKey(typeof(Project)), SyncRoot, Indexed]
        public int ProjectID { get; set; }

        /// <summary>
        /// ActiveVersionID and RecordDefinitionID carry SyncForeignKey but, unlike ProjectID, no
        /// ForeignKey attribute.
        /// </summary>
        [SyncForeignKey(typeof(WorkflowVersion))]
		[Indexed]
		public int ActiveVersionID { get; set; }
		[Ignore]
		public WorkflowVersion ActiveVersion { get { return LazyLoader.Getter<Workflow, WorkflowVersion>(this, model => model.ActiveVersionID); } }

        [SyncForeignKey(typeof(RecordDefinition))]
        [Indexed]
        public int RecordDefinitionID { get; set; }

        [Ignore]
        public RecordDefinition RecordDefinition { get { return LazyLoader.Getter<Workflow, RecordDefinition>(this, model => model.RecordDefinitionID); } }

        public String Name { get; set; }

		public String ButtonText { get; set; }

        [Ignore]
        public IEnumerable<WorkflowVersion> Versions { get; set; }

        [Ignore]
        public IEnumerable<WorkflowRole> Roles { get; set; }

		public bool PlanApplicable { get; set; }

        [Indexed, SQLite.MaxLength(36)]
		public string SyncGuid { get; set; }

		[Indexed]
		public int SyncID { get; set; }
	}
}
