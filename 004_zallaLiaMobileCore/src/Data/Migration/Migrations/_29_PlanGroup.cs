/*
 * Creates a PlanGroup table and adds a nullable PlanGroupID column to Plan. Each step is guarded,
 * so an existing table or column is left as it is.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _29_PlanGroup : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "0E5C9C9152E9CB34C2D9E7344E9A3578"; }
        }

        public override string Hash
        {
            get { return "B6AE1D77CBE6CBC03BC3750F88E6984A"; }
        }

        public override void ApplyMigration()
        {
            // PlanGroup starts with a SyncGuid but no SyncID; _30_Add_SyncIDToPlanGroupTable adds
            // that column.
            Connection.Execute(@"
                CREATE TABLE IF NOT EXISTS 'PlanGroup'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'Name' NVARCHAR(254),
                    'ProjectID' INTEGER,
                    'SyncGuid' UNIQUEIDENTIFIER
                );");

            // DEFAULT NULL leaves every existing plan without a group.
            if (!ColumnExists("Plan", "PlanGroupID"))
                Connection.Execute("ALTER TABLE Plan ADD COLUMN PlanGroupID INTEGER DEFAULT NULL;");
        }
    }
}
