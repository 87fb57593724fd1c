/*
 * Creates WorkflowNodeRole and WorkflowNodeFieldDefinition. Each of these link tables pairs a
 * WorkflowNodeID with a RoleID or a RecordFieldDefinitionID and carries SyncGuid and SyncID. Each
 * of the two ID columns in both tables gets its own index.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class RolesForNodes : DatabaseMigration
    {
        public override string ParentMigration
        {
            // Matches the Hash of RolesForChoices; this class's Hash is the parent named by
            // NewMigration.
            get { return "62AB1BC54C4EB47FB3B1BEE54C1CC9B6"; }
        }

        public override string Hash
        {
            get { return "8E7A5C2CE6C9B62699B1D00348BA1AE9"; }
        }

        public override void ApplyMigration()
        {
            // No IF NOT EXISTS, so the table must not exist yet. No uniqueness constraint covers
            // the RoleID and WorkflowNodeID pair.
            Connection.Execute(@"CREATE TABLE 'WorkflowNodeRole'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'RoleID' integer,
                                'WorkflowNodeID' integer,
                                'SyncGuid' varchar(36),
                                'SyncID' integer
                            );");
            // Indexing each ID column separately serves lookups from the role side and from the
            // node side.
            Connection.Execute("CREATE INDEX 'WorkflowNodeRole_RoleID' on 'WorkflowNodeRole'('RoleID');");
            Connection.Execute("CREATE INDEX 'WorkflowNodeRole_WorkflowNodeID' on 'WorkflowNodeRole'('WorkflowNodeID');");

            // This table has the same shape as WorkflowNodeRole, with RecordFieldDefinitionID in
            // place of RoleID, and it is indexed the same way below.
            Connection.Execute(@"CREATE TABLE 'WorkflowNodeFieldDefinition'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'RecordFieldDefinitionID' integer,
                                'WorkflowNodeID' integer,
                                'SyncGuid' varchar(36),
                                'SyncID' integer
                            );");
            Connection.Execute("CREATE INDEX 'WorkflowNodeFieldDefinition_RecordFieldDefinitionID' on 'WorkflowNodeFieldDefinition'('RecordFieldDefinitionID');");
            Connection.Execute("CREATE INDEX 'WorkflowNodeFieldDefinition_WorkflowNodeID' on 'WorkflowNodeFieldDefinition'('WorkflowNodeID');");
        }
    }
}
