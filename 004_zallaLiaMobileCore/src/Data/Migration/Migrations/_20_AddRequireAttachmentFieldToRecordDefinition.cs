/*
 * Adds a RequireAttachment bool column to RecordDefinition if it is not already there.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _20_AddRequireAttachmentFieldToRecordDefinition : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "74EAB36F8218B961336767A7ED7E2284"; }
        }

        public override string Hash
        {
            get { return "D7B51B102EB872DFF01EA771285BAC3F"; }
        }

        public override void ApplyMigration()
        {
            // The check skips the ALTER when the column exists, because SQLite rejects a duplicate
            // column name.
            if (!ColumnExists("RecordDefinition", "RequireAttachment"))
            {
                Connection.Execute("ALTER TABLE RecordDefinition ADD COLUMN RequireAttachment bool;");
            }
        }
    }
}
