/*
 * Schema migration that adds a PlanApplicable INTEGER column to Workflow and then resets the
 * project sync delta. Existing rows get NULL in the new column.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core
{
    public class _22_AddPlanApplicableFieldToWorkflow : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "0CE48603689F3A8338EDB270A021152D"; }
        }

        public override string Hash
        {
            get { return "4AC8911CD779043A2AE17B76710B698D"; }
        }

        public override void ApplyMigration()
        {

            // The existence check lets the migration run again without error, because SQLite
            // rejects adding a duplicate column.
            if (!ColumnExists("Workflow", "PlanApplicable"))
            {
                Connection.Execute("ALTER TABLE Workflow ADD COLUMN PlanApplicable INTEGER");
            }

            ResetProjectSyncDelta();
        }
    }
}
