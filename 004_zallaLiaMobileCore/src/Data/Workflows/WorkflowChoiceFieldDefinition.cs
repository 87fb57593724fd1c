/*
 * Maps a SQLite row that links a workflow choice to a record field definition, storing both as
 * indexed integer keys and reading them back as objects through LazyLoader.Getter on each property
 * access.
 */
using Newtonsoft.Json;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    public class WorkflowChoiceFieldDefinition : ISyncObject, IRecord
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		/// <summary>
		/// Only this key sets RequiresAccessor = false; WorkflowChoiceID leaves it unset, and each
		/// SyncForeignKey carries an explicit Name.
		/// </summary>
		[ForeignKey(typeof(RecordFieldDefinition), RequiresAccessor = false), SyncForeignKey(typeof(RecordFieldDefinition), Name = "RecordFieldDefinition"), Indexed]
		public int RecordFieldDefinitionID { get; set; }
        [Ignore]
        public RecordFieldDefinition RecordFieldDefinition { get { return LazyLoader.Getter<WorkflowChoiceFieldDefinition, RecordFieldDefinition>(this, model => model.RecordFieldDefinitionID); } }

		[ForeignKey(typeof(WorkflowChoice)), SyncForeignKey(typeof(WorkflowChoice), Name = "WorkflowChoice"), Indexed]
		public int WorkflowChoiceID { get; set; }
        [Ignore]
        public WorkflowChoice WorkflowChoice { get { return LazyLoader.Getter<WorkflowChoiceFieldDefinition, WorkflowChoice>(this, model => model.WorkflowChoiceID); } }

        [Indexed, SQLite.MaxLength(36)]
		public string SyncGuid { get; set; }

		[Indexed]
		public int SyncID { get; set; }
	}
}
