/*
 * Schema migration that adds a CalendarView table, owned by a project, and a
 * CalendarRecordFieldDefinition table that links each calendar view to record field definitions.
 * It then indexes the integer ID columns these tables are looked up by. Its ParentMigration equals
 * HyperlinksMigration's Hash, and its own Hash is StepMigration's parent, which places it between
 * those two steps.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class CalendarsMigration : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "97B9685F366BA851FB5342EEAB4938DB"; }
        }

        public override string Hash
        {
            get { return "2B9EACEC0909A56E59945B0944F116F6"; }
        }


        public override void ApplyMigration()
        {
            // No foreign key constraints are declared, so the links between a view, its project
            // and its field rows rest only on the plain integer ID columns.
            Connection.Execute(@"CREATE TABLE 'CalendarView'(
                            'ID' integer primary key autoincrement not null ,
                            'Name' varchar(140) ,
                            'ProjectID' integer ,                            
                            'SyncID' integer ,
                            'SyncGuid' varchar(36) );");

            // Each row links one calendar view to one field definition, so a view with three
            // fields needs three rows; the schema does not stop the same pair from being stored
            // twice.
            Connection.Execute(@"CREATE TABLE 'CalendarRecordFieldDefinition'(
                            'ID' integer primary key autoincrement not null ,                            
                            'CalendarViewID' integer ,                            
                            'RecordFieldDefinitionID' integer ,                            
                            'SyncID' integer ,
                            'SyncGuid' varchar(36) );");

            // Together, the three indexes cover finding the views of a project, the fields of a
            // view, and the views that use a field.
            Connection.Execute(@"CREATE INDEX 'CalendarView_ProjectID' on 'CalendarView'('ProjectID');");
            Connection.Execute(@"CREATE INDEX 'CalendarRecordFieldDefinition_CalendarViewID' on 'CalendarRecordFieldDefinition'('CalendarViewID');");
            Connection.Execute(@"CREATE INDEX 'CalendarRecordFieldDefinition_RecordFieldDefinitionID' on 'CalendarRecordFieldDefinition'('RecordFieldDefinitionID');");
        }
    }
}
