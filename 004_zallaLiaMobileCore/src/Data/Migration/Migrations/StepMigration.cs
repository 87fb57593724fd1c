/*
 * Adds step definitions and the records that complete them. StepDefinition belongs to a project
 * and names the record type that fulfils it. RecordCompletionItem ties a parent record and a
 * completing record to one step. Both tables carry SyncID and SyncGuid. Its parent is
 * CalendarsMigration's Hash, and its own Hash is the parent of IFileAttachmentIntToLong.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class StepMigration : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "2B9EACEC0909A56E59945B0944F116F6"; }
        }

        public override string Hash
        {
            get { return "C46BEB1C27ECD0E0F9905A61D87D0073"; }
        }

        public override void ApplyMigration()
        {
            // RecordCompletionItem is created before StepDefinition even though it refers to it
            // through StepID. No foreign key constraints are declared, so the order in which the
            // two tables are created does not matter.
            Connection.Execute(@"CREATE TABLE 'RecordCompletionItem'(
                            'ID' integer primary key autoincrement not null ,
                            'ParentRecordID' integer ,
                            'CompletingRecordID' integer ,
                            'StepID' integer ,
                            'SyncID' integer ,
                            'SyncGuid' varchar(36) );");

            Connection.Execute(@"CREATE TABLE 'StepDefinition'(
                            'ID' integer primary key autoincrement not null ,
                            'Title' varchar(140) ,
                            'Description' varchar(140) ,
                            'FulfillingRecordTypeID' integer ,
                            'ProjectID' integer ,
                            'SyncID' integer ,
                            'SyncGuid' varchar(36) );");

            // The indexes are built only after both tables exist, with one index for each integer
            // link column and none on the sync keys.
            Connection.Execute(@"CREATE INDEX 'RecordCompletionItem_ParentRecordID' on 'RecordCompletionItem'('ParentRecordID');");
            Connection.Execute(@"CREATE INDEX 'RecordCompletionItem_CompletingRecordID' on 'RecordCompletionItem'('CompletingRecordID');");
            Connection.Execute(@"CREATE INDEX 'RecordCompletionItem_StepID' on 'RecordCompletionItem'('StepID');");
            Connection.Execute(@"CREATE INDEX 'StepDefinition_FulfillingRecordTypeID' on 'StepDefinition'('FulfillingRecordTypeID');");
            Connection.Execute(@"CREATE INDEX 'StepDefinition_ProjectID' on 'StepDefinition'('ProjectID');");
        }
    }
}
