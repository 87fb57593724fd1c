/*
 * Maps a record definition to a project as a synced SQLite row, with SyncID, ProjectID and
 * RecordDefinitionID each indexed for lookups.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Roles;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Repositories
{
    public class UserRecordDefinition : IRecord
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        [Indexed]
        public int ProjectID { get; set; }
        [Indexed]
        public int RecordDefinitionID { get; set; }
    }
}
