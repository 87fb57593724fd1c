using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    /// <summary>
    /// Adds SyncID to Workflow: the class stores it, and the sync writes it with every workflow.
    /// </summary>
    class _38_AddSyncIDToWorkflow : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "0C9DED5D4A172AFE47E705EDE0922741"; }
        }

        public override string Hash
        {
            get { return "EE1FF006A6E00F943773A56D6BB7BB64"; }
        }

        public override void ApplyMigration()
        {
            if (!ColumnExists("Workflow", "SyncID"))
            {
                Connection.Execute("ALTER TABLE Workflow ADD COLUMN SyncID INTEGER DEFAULT 0;");
                Connection.Execute("CREATE INDEX IF NOT EXISTS Workflow_SyncID ON Workflow (SyncID);");
            }
        }
    }
}
