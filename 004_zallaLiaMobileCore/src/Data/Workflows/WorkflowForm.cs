/*
 * Maps a titled workflow form bound to one record definition as a SQLite row; its sections are
 * held in memory only.
 */
using System;
using System.Collections.Generic;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    [NeverDeletedRemotely]
    public class WorkflowForm : IRecord, ISyncObject
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		public String Title { get; set; }

		[SyncForeignKey(typeof(RecordDefinition)), ForeignKey(typeof(RecordDefinition), RequiresAccessor = false), Indexed]
		public int RecordDefinitionID { get; set; }
        [Ignore]
        public RecordDefinition RecordDefinition { get { return LazyLoader.Getter<WorkflowForm, RecordDefinition>(this, model => model.RecordDefinitionID); } }

		/// <summary>
		/// [Ignore] keeps Sections out of the table, so it is null until assigned.
		/// </summary>
		[Ignore]			
		public IEnumerable<WorkflowFormSection> Sections { get; set; }

		[Indexed, SQLite.MaxLength(36)] 
		public string SyncGuid { get; set; }
	}
}
