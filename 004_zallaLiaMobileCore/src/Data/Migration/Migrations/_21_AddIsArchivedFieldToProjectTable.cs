/*
 * Adds an IsArchived bool column to Project if it is not already there.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _21_AddIsArchivedFieldToProjectTable : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "D7B51B102EB872DFF01EA771285BAC3F"; }
        }

        public override string Hash
        {
            get { return "0CE48603689F3A8338EDB270A021152D"; }
        }

        public override void ApplyMigration()
        {
            // The guard lets a database that already has the column pass without an error.
            if (!ColumnExists("Project", "IsArchived"))
            {
                Connection.Execute("ALTER TABLE Project ADD COLUMN IsArchived bool;");
            }
        }
    }
}
