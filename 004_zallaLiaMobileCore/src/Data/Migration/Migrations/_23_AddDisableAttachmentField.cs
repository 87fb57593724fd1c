/*
 * Adds a DisableAttachments bool column to RecordDefinition if it is missing, then resets the
 * project sync delta.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _23_AddDisableAttachmentField : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "4AC8911CD779043A2AE17B76710B698D"; }
        }

        public override string Hash
        {
            get { return "B5A06133D3763BAF6B801076F4CD05FA"; }
        }

        public override void ApplyMigration()
        {
            if (!ColumnExists("RecordDefinition", "DisableAttachments"))
            {
                Connection.Execute("ALTER TABLE RecordDefinition ADD COLUMN DisableAttachments bool;");
                
            }
            // Runs outside the guard, so the sync delta is reset even when the column already
            // existed.
            ResetProjectSyncDelta();
        }
    }
}
