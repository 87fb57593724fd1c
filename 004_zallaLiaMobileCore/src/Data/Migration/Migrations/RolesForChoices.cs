/*
 * Creates WorkflowChoiceRole and WorkflowChoiceFieldDefinition. Each of these link tables pairs a
 * WorkflowChoiceID with a RoleID or a RecordFieldDefinitionID and carries SyncGuid and SyncID.
 * Each of the two ID columns in both tables gets its own index.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class RolesForChoices : DatabaseMigration
    {
        public override string ParentMigration
        {
            // Matches the Hash of StepRemoval, and RolesForNodes names this class's Hash as its
            // parent.
            get { return "3BCB72E65B365F762651F12C028F7BB1"; }
        }

        public override string Hash
        {
            get { return "62AB1BC54C4EB47FB3B1BEE54C1CC9B6"; }
        }

        public override void ApplyMigration()
        {
            // No IF NOT EXISTS, so the table must not exist yet. There is no uniqueness constraint
            // on the RoleID and WorkflowChoiceID pair, so duplicate pairs are stored.
            Connection.Execute(@"CREATE TABLE 'WorkflowChoiceRole'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'RoleID' integer,
                                'WorkflowChoiceID' integer,
                                'SyncGuid' varchar(36),
                                'SyncID' integer
                            );");
            // One index per ID column, so both lookups can use an index: all choices for a role
            // and all roles for a choice.
            Connection.Execute("CREATE INDEX 'WorkflowChoiceRole_RoleID' on 'WorkflowChoiceRole'('RoleID');");
            Connection.Execute("CREATE INDEX 'WorkflowChoiceRole_WorkflowChoiceID' on 'WorkflowChoiceRole'('WorkflowChoiceID');");

            // This table has the same shape as WorkflowChoiceRole, with RecordFieldDefinitionID in
            // place of RoleID, and it is indexed the same way below.
            Connection.Execute(@"CREATE TABLE 'WorkflowChoiceFieldDefinition'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'RecordFieldDefinitionID' integer,
                                'WorkflowChoiceID' integer,
                                'SyncGuid' varchar(36),
                                'SyncID' integer
                            );");
            Connection.Execute("CREATE INDEX 'WorkflowChoiceFieldDefinition_RecordFieldDefinitionID' on 'WorkflowChoiceFieldDefinition'('RecordFieldDefinitionID');");
            Connection.Execute("CREATE INDEX 'WorkflowChoiceFieldDefinition_WorkflowChoiceID' on 'WorkflowChoiceFieldDefinition'('WorkflowChoiceID');");
        }
    }
}
