/*
 * Adds a SyncID integer column, defaulting to NULL, to RecordDefinition. It runs after
 * _31_ProgressIndicators, whose Hash equals this ParentMigration.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _30_AddSyncIDForRecordDefinition : DatabaseMigration
    {
        public override string ParentMigration { get { return "F04EE64943700BAE8663826AC853411E"; } }
        public override string Hash { get { return "0C2792C9F9BAA634C440A00B72315C28"; } }

        public override void ApplyMigration()
        {
            // SQLite's ALTER TABLE ADD COLUMN has no IF NOT EXISTS form, so this check lets the
            // step run against a table that already has the column.
            if (!ColumnExists("RecordDefinition", "SyncID"))
            {
                Connection.Execute("ALTER TABLE RecordDefinition ADD COLUMN SyncID INTEGER DEFAULT NULL;");
            }
        }
    }
}
