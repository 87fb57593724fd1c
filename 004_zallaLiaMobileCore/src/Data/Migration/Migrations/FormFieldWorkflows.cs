/*
 * Creates three link tables, each with an autoincrement ID plus SyncGuid and SyncID columns. It
 * also adds CanStartWorkflow to WorkflowFormField and then resets the project sync delta. None of
 * the statements checks for existing objects, so the method expects none of these tables or the
 * new column to exist yet.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class FormFieldWorkflows : DatabaseMigration
    {
        public override string ParentMigration
        {
            // Matches the Hash of RemoveBodyFromPlan, and ExtraRecordFieldDefinitionProperties
            // names this class's Hash as its parent.
            get { return "29CF840C8265D3088E0DB9BFF6244460"; }
        }

        public override string Hash
        {
            get { return "A2D61ECEC4EA15454F00C3AC9E500E8C"; }
        }

        public override void ApplyMigration()
        {
            Connection.Execute(@"CREATE TABLE 'FormFieldWorkflow'(
                            'ID' integer primary key autoincrement not null ,
                            'WorkflowFormFieldID' integer ,
                            'WorkflowID' integer ,
                            'SyncGuid' varchar(36) ,
                            'SyncID' integer );
                            ");
            Connection.Execute(@"CREATE TABLE 'FormFieldWorkflowRole'(
                            'ID' integer primary key autoincrement not null ,
                            'FormFieldWorkflowID' integer ,
                            'RoleID' integer ,
                            'SyncGuid' varchar(36) ,
                            'SyncID' integer );
                            ");
            // Besides RecordID and RecordFieldID, it stores an IsPlaceholder integer flag and a
            // 36-character RecordSyncGuid, the same width as SyncGuid.
            Connection.Execute(@"CREATE TABLE 'RecordFieldAssociatedRecord'(
                            'ID' integer primary key autoincrement not null ,
                            'RecordID' integer ,
                            'RecordFieldID' integer ,
                            'SyncGuid' varchar(36) ,
                            'SyncID' integer,
                            'IsPlaceholder' integer,
                            'RecordSyncGuid' varchar(36) );
                            ");

            Connection.Execute("ALTER TABLE WorkflowFormField ADD COLUMN CanStartWorkflow integer;");
            // Inherited from DatabaseMigration; it runs last, after every table and column above
            // exists.
            ResetProjectSyncDelta();
        }
    }
}
