/*
 * Adds a LastSynced datetime column to ProjectUser if it is missing.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    class _26_LastSyncedFieldToProjectUser : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "C2ED92B7C289299FAB5CF4EE12603763"; }
        }

        public override string Hash
        {
            get { return "32B4C532099471FA8FED2C97202CFB57"; }
        }

        public override void ApplyMigration()
        {
            // The existence check lets the migration pass on a database that already has the
            // column.
            if (!ColumnExists("ProjectUser", "LastSynced"))
            {
                Connection.Execute("ALTER TABLE ProjectUser ADD COLUMN LastSynced datetime;");
            }

        }
    }
}
