/*
 * Adds a nullable ParentId integer column to PlanGroup if it is missing.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    class _36_AddParentIdToPlanGroup : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "4F5792A07E9A67469EDA44A1E6B3B8EE"; }
        }

        public override string Hash
        {
            get { return "D340BCC7C57E963DB6C4E2D07FEFED68"; }
        }

        public override void ApplyMigration()
        {
            // Existing groups get NULL as ParentId; the column has no foreign-key constraint.
            if (!ColumnExists("PlanGroup", "ParentId"))
                this.Connection.Execute("ALTER TABLE PlanGroup ADD COLUMN ParentId INTEGER DEFAULT NULL;");
        }
    }
}
