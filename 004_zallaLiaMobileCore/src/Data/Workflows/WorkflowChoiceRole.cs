/*
 * Maps a SQLite row pairing a workflow choice with a role, each kept as an indexed integer key
 * with an object accessor through LazyLoader.Getter, plus a GUID-length SyncGuid and an indexed
 * SyncID.
 */
using Newtonsoft.Json;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Roles;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    public class WorkflowChoiceRole : ISyncObject, IRecord
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[ForeignKey(typeof(Role), RequiresAccessor = false), SyncForeignKey(typeof(Role), Name = "Role"), Indexed]
		public int RoleID { get; set; }
        /// <summary>
        /// No backing field: each read calls LazyLoader.Getter again with RoleID.
        /// </summary>
        [Ignore]
        public Role Role { get { return LazyLoader.Getter<WorkflowChoiceRole, Role>(this, model => model.RoleID); } }

		[ForeignKey(typeof(WorkflowChoice)), SyncForeignKey(typeof(WorkflowChoice), Name = "WorkflowChoice"), Indexed]
		public int WorkflowChoiceID { get; set; }
        [Ignore]
        public WorkflowChoice WorkflowChoice { get { return LazyLoader.Getter<WorkflowChoiceRole, WorkflowChoice>(this, model => model.WorkflowChoiceID); } }

        [Indexed, SQLite.MaxLength(36)]
		public string SyncGuid { get; set; }

		[Indexed]
		public int SyncID { get; set; }
	}
}
