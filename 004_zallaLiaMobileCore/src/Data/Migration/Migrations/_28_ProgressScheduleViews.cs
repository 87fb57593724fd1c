/*
 * Prepares the schema for progress-schedule views. Guarded ALTERs add SyncID and three date-field
 * references to RecordDefinitionView. CREATE TABLE IF NOT EXISTS statements add tables for
 * completion information, views, field ordering, steps and searched records. Every statement is
 * guarded, so the method can run on a database that already has some of these objects. The tables
 * point at each other only through integer ID columns with no foreign-key constraints. For
 * example, StepLink joins a StepDefinitionID to a RowRecordDefinitionID, and
 * ProgressScheduleStepDefinition joins a ProgressScheduleViewID to a StepLinkID.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _28_ProgressScheduleViews : DatabaseMigration
    {
        /// <summary>
        /// Matches the Hash of _27_AddUserIdColumnToRecordComments; _29_PlanGroup names this
        /// class's Hash as its parent.
        /// </summary>
        public override string ParentMigration
        {
            get { return "D105106A794A3B675F16FA0122601555"; }
        }

        public override string Hash
        {
            get { return "0E5C9C9152E9CB34C2D9E7344E9A3578"; }
        }

        /// <summary>
        /// In SQLite, declared names such as UNIQUEIDENTIFIER, NVARCHAR(140) and BIT only set a
        /// column affinity; lengths like 140 are not enforced.
        /// </summary>
        public override void ApplyMigration ()
        {
            // add the optional fields to RecordDefinitionView if they do not overlap
            // those that already exist
            if (! ColumnExists ("RecordDefinitionView", "SyncID"))
                this.Connection.Execute ("ALTER TABLE 'RecordDefinitionView' ADD COLUMN 'SyncID' INTEGER;");
            // DEFAULT NULL means existing RecordDefinitionView rows hold NULL in each of the three
            // date-field columns after the ALTER.
            if (! ColumnExists ("RecordDefinitionView", "PlannedStartDateFieldID"))
                this.Connection.Execute ("ALTER TABLE 'RecordDefinitionView' ADD COLUMN 'PlannedStartDateFieldID' INTEGER DEFAULT NULL;");
            if (! ColumnExists ("RecordDefinitionView", "ActualStartDateFieldID"))
                this.Connection.Execute ("ALTER TABLE 'RecordDefinitionView' ADD COLUMN 'ActualStartDateFieldID' INTEGER DEFAULT NULL;");
            if (! ColumnExists ("RecordDefinitionView", "ActualFinishDateFieldID"))
                this.Connection.Execute ("ALTER TABLE 'RecordDefinitionView' ADD COLUMN 'ActualFinishDateFieldID' INTEGER DEFAULT NULL;");

            // table to hold whether a record can be considered completed
            this.Connection.Execute (@"
                CREATE TABLE IF NOT EXISTS 'RecordDefinitionCompletionInformation'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'RecordDefinitionID' INTEGER,
                    'CompletionFieldID' INTEGER,
                    'CompletionType' INTEGER,
                    'HasTargetDate' BIT,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");

            // table to hold progress schedule view information
            this.Connection.Execute (@"
                CREATE TABLE IF NOT EXISTS 'ProgressScheduleView'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'Name' NVARCHAR(140),
                    'Description' NVARCHAR(140),
                    'RecordDefinitionID' INTEGER,
                    'TitleScheduleRecordFieldDefinitionID' INTEGER,
                    'SystemScheduleRecordFieldDefinitionID' INTEGER,
                    'SortableScheduleRecordFieldDefinitionID' INTEGER,
                    'PlannedStartEditable' BIT,
                    'PlannedFinishEditable' BIT,
                    'ActualStartEditable' BIT,
                    'ActualFinishEditable' BIT,
                    'SearchQuery' NVARCHAR(140),
                    'ProjectID' INTEGER,
                    'IsVisible' BIT,
                    'IsSyncable' BIT,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");

            // table to hold progress schedule field ordering
            this.Connection.Execute (@"
                CREATE TABLE IF NOT EXISTS 'ProgressScheduleRecordFieldDefinition'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'SortOrder' INTEGER,
                    'RecordFieldDefinitionID' INTEGER,
                    'ProgressScheduleViewID' INTEGER,
                    'IsVisibleOnMobile' BIT,
                    'IsSortField' BIT,
                    'IsHidden' BIT,
                    'IsFrozen' BIT,
                    'IsHyperlink' BIT,
                    'IsVisibleInUpdateMode' BIT,
                    'OrderByDesc' BIT,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");

            // tables to hold progress schedule step information
            this.Connection.Execute (@"
                CREATE TABLE IF NOT EXISTS 'StepAssociation'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'StepLinkID' INTEGER,
                    'RowRecordID' INTEGER,
                    'StepRecordID' INTEGER,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");

            // StepRemoval dropped an earlier StepDefinition table. IF NOT EXISTS creates this
            // layout only when no table of that name exists, so an existing StepDefinition table
            // keeps its old columns.
            this.Connection.Execute (@"
                CREATE TABLE IF NOT EXISTS 'StepDefinition'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'Title' NVARCHAR(140),
                    'Description' NVARCHAR(140),
                    'FulfillingRecordDefinitionID' INTEGER,
                    'ProjectID' INTEGER,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");

            // StepAssociation and ProgressScheduleStepDefinition both refer to rows of this table
            // through their StepLinkID columns.
            this.Connection.Execute (@"
                CREATE TABLE IF NOT EXISTS 'StepLink'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'StepDefinitionID' INTEGER,
                    'RowRecordDefinitionID' INTEGER,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");

            // SortOrder orders the step links inside one view, in the same way that
            // ProgressScheduleRecordFieldDefinition orders fields.
            this.Connection.Execute (@"
                CREATE TABLE IF NOT EXISTS 'ProgressScheduleStepDefinition'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'SortOrder' INTEGER,
                    'ProgressScheduleViewID' INTEGER,
                    'StepLinkID' INTEGER,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");

            // This is the only table here without SyncGuid or SyncID. It refers to records and
            // views by their SyncID values rather than by local IDs.
            this.Connection.Execute (@"
                CREATE TABLE IF NOT EXISTS 'ProgressScheduleSearchedRecord'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'RecordSyncID' INTEGER,
                    'ProgressScheduleViewSyncID' INTEGER
                );
            ");
        }
    }
}
