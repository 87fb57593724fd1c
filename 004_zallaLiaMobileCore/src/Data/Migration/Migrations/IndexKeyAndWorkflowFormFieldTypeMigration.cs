/*
 * Adds IndexKey (varchar 140) to RecordFieldDefinition and an integer Type column to
 * WorkflowFormField. It then zeroes SyncDelta on every Project row.
 */
using System;
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class IndexKeyAndWorkflowFormFieldTypeMigration : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "D7557B0F478CB46812486297C7AD9F60"; }
        }

        public override string Hash
        {
            get { return "20079920B403906C2B5F4E0B9C2AC870"; }
        }

        public override void ApplyMigration()
        {
            Connection.Execute("ALTER TABLE RecordFieldDefinition ADD COLUMN IndexKey varchar(140);");
            Connection.Execute("ALTER TABLE WorkflowFormField ADD COLUMN Type integer;");
            // There is no WHERE clause, so every project's SyncDelta becomes 0; later migrations
            // call ResetProjectSyncDelta here instead.
            Connection.Execute("UPDATE Project SET SyncDelta = 0 ");
        }
    }
}
