/*
 * Adds IsTimestamp to WorkflowFormField and IsAdministrator to ProjectUser, both as bool columns.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _25_AddWorkflowIsTimestamp : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "3C139400CA6ED0FA27F5E7B2E05FD951"; }
        }

        public override string Hash
        {
            get { return "C2ED92B7C289299FAB5CF4EE12603763"; }
        }

        public override void ApplyMigration()
        {
            // Each column has its own check, so one column can be added even if the other is
            // already present.
            if(!ColumnExists("WorkflowFormField", "IsTimestamp"))
            {
                Connection.Execute("ALTER TABLE WorkflowFormField ADD COLUMN IsTimestamp bool;");
            }
            if(!ColumnExists("ProjectUser","IsAdministrator"))
            {
                Connection.Execute("ALTER TABLE ProjectUser ADD COLUMN IsAdministrator bool;");
            }
            
        }
    }
}
