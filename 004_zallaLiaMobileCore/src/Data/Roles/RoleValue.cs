/*
 * Maps one SQLite row tied to a role option group, with a Write flag and indexed integer slots for
 * an object, an option group value, a user and a role.
 */
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;
namespace zallaLia.Mobile.Core.Data.Roles
{   
    public class RoleValue : IRecord, ISyncObject
    {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[Indexed]
        public int SyncID { get; set; }

		[Indexed, SQLite.MaxLength(36)]
        public string SyncGuid { get; set; }

		[ForeignKey(typeof(RoleOptionGroup)), SyncForeignKey(typeof(RoleOptionGroup)), Indexed]
        public int RoleOptionGroupID { get; set; }

		[Indexed, ClientSideOnly]
		public int ObjectID { get; set; }

		public bool Write { get; set; }

		/// <summary>
		/// Plain ints with no foreign-key attribute; a slot left unset holds 0.
		/// </summary>
		[Indexed]
		public int OptionGroupValueID { get; set; }

		[Indexed]
		public int UserID { get; set; }

		[Indexed]
		public int RoleID { get; set; }
	}
}
