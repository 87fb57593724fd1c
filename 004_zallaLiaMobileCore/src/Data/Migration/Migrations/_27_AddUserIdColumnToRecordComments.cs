/*
 * Adds an integer UserID column to RecordComment if it is missing.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    class _27_AddUserIdColumnToRecordComments : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "32B4C532099471FA8FED2C97202CFB57"; }
        }

        public override string Hash
        {
            get { return "D105106A794A3B675F16FA0122601555"; }
        }

        public override void ApplyMigration()
        {
            // The guard avoids SQLite's duplicate-column error when UserID is already present.
            if (!ColumnExists("RecordComment", "UserID"))
            {
                this.Connection.Execute("ALTER TABLE RecordComment ADD COLUMN UserID int;");
            }
        }
    }
}
