/*
 * Maps a SQLite row that pairs a FormFieldWorkflow with a Role, each held as an indexed integer
 * key and read back as an object through LazyLoader.Getter.
 */
using Newtonsoft.Json;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Roles;

namespace zallaLia.Mobile.Core.Data.Workflows
{
    public class FormFieldWorkflowRole : IRecord, ISyncObject
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[ForeignKey(typeof(FormFieldWorkflow), RequiresAccessor = true), SyncForeignKey(typeof(FormFieldWorkflow)), Indexed]
        public int FormFieldWorkflowID { get; set; }
        [Ignore]
        public FormFieldWorkflow FormFieldWorkflow { get { return LazyLoader.Getter<FormFieldWorkflowRole, FormFieldWorkflow>(this, model => model.FormFieldWorkflowID); } }

		/// <summary>
		/// Read through the Role property, whose getter has no backing field and calls
		/// LazyLoader.Getter on every access.
		/// </summary>
		[ForeignKey(typeof(Role), RequiresAccessor = false), SyncForeignKey(typeof(Role)), Indexed]
        public int RoleID { get; set; }
        [Ignore]
        public Role Role { get { return LazyLoader.Getter<FormFieldWorkflowRole, Role>(this, model => model.RoleID); } }

        [Indexed, SQLite.MaxLength(36)]
		public string SyncGuid { get; set; }

		[Indexed]
		public int SyncID { get; set; }
	}
}
