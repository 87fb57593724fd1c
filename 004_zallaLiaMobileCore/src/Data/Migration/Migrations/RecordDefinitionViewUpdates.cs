/*
 * Rebuilds RecordDefinitionView so that the DueDateFieldID column becomes
 * PlannedFinishDateFieldID. It does this in four steps: rename the old table aside, create the new
 * table, copy the rows across with their IDs kept, and drop the old table. Zero IDs in the new
 * column are then turned into NULL, and indexes are added. Its parent and its own Hash do not
 * match any other migration here.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class RecordDefinitionViewUpdates : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "12C3F6F142243547F4A89841E6E4495C"; }
        }

        public override string Hash
        {
            get { return "E50C3EFDF3DE46D69D00F41ED0756617"; }
        }


        public override void ApplyMigration()
        {
            // Renaming first frees the name for the new table; until the drop below, both copies
            // of the rows exist.
            Connection.Execute(@"ALTER TABLE RecordDefinitionView RENAME TO OldRecordDefinitionView");

            Connection.Execute(@"CREATE TABLE 'RecordDefinitionView'(
                            'ID' integer primary key autoincrement not null ,
                            'RecordDefinitionID' integer ,
                            'TitleFieldID' integer ,
                            'SummaryFieldID' integer ,
                            'PlannedFinishDateFieldID' integer ,
                            'StatusFieldID' integer ,
                            'SyncGuid' varchar(36) );");

            // Columns map by position, so DueDateFieldID lands in PlannedFinishDateFieldID.
            // Copying ID keeps existing references to view rows pointing at the same rows. Any
            // column of the old table not listed here is not carried over.
            Connection.Execute(@"   INSERT INTO RecordDefinitionView(ID, RecordDefinitionID, TitleFieldID, SummaryFieldID, PlannedFinishDateFieldID, StatusFieldID, SyncGuid)
                                    SELECT ID, RecordDefinitionID, TitleFieldID, SummaryFieldID, DueDateFieldID, StatusFieldID, SyncGuid
                                    FROM OldRecordDefinitionView
                                ");

            Connection.Execute(@"DROP TABLE OldRecordDefinitionView");

            // A row copied with DueDateFieldID 0 ends up with PlannedFinishDateFieldID NULL. Zeros
            // in the other field ID columns are left as they are.
            Connection.Execute(@"UPDATE RecordDefinitionView SET PlannedFinishDateFieldID = NULL WHERE PlannedFinishDateFieldID = 0");

            // The indexes are created after the copy because any indexes on the old table go with
            // it when it is dropped.
            Connection.Execute("CREATE INDEX 'RecordDefinitionView_RecordDefinitionID' on 'RecordDefinitionView'('RecordDefinitionID');");
            Connection.Execute("CREATE INDEX 'RecordDefinitionView_PlannedFinishDateFieldID' on 'RecordDefinitionView'('PlannedFinishDateFieldID');");
            Connection.Execute("CREATE INDEX 'RecordDefinitionView_SyncGuid' on 'RecordDefinitionView'('SyncGuid');");
        }
    }
}
