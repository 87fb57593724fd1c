/*
 * Adds a SyncID column to RecordFieldDefinition if it is missing, then resets the project sync
 * delta. _19_AddPlanUserTable names this class's Hash as its ParentMigration.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class ExtraRecordFieldDefinitionProperties : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "A2D61ECEC4EA15454F00C3AC9E500E8C"; }
        }

        public override string Hash
        {
            get { return "827869055280A105F73A0A6D4AECDA72"; }
        }

        public override void ApplyMigration()
        {
            // The column check lets a database that already has SyncID pass, because SQLite
            // rejects adding a column name twice.
            if (!ColumnExists("RecordFieldDefinition", "SyncID"))
            {
                Connection.Execute("ALTER TABLE RecordFieldDefinition ADD COLUMN SyncID integer;");
            }
            ResetProjectSyncDelta();
        }
    }
}
