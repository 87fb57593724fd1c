/*
 * Adds a nullable SyncID integer column to PlanGroup if it is missing.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _30_Add_SyncIDToPlanGroupTable : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "B6AE1D77CBE6CBC03BC3750F88E6984A"; }
        }

        public override string Hash
        {
            get { return "4854533F346F6030834333AC61ECE413"; }
        }

        public override void ApplyMigration()
        {
            // The check skips the ALTER on databases where PlanGroup already has SyncID.
            if (!ColumnExists("PlanGroup", "SyncID"))
                this.Connection.Execute("ALTER TABLE PlanGroup ADD COLUMN SyncID INTEGER DEFAULT NULL;");
        }
    }
}
