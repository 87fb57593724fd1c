/*
 * Creates three tables for completion indicators: milestone time ranges, milestone task indicators
 * and progress task indicators. Each table has an autoincrement ID and SyncGuid/SyncID columns.
 * Parent tables are referenced only by plain integer ID columns, with no declared foreign key
 * constraints. Each CREATE TABLE uses IF NOT EXISTS, so running it again leaves existing tables
 * and their data untouched. The statements run one after another with no arguments, which sends
 * them through the parameterless Execute path.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _31_ProgressIndicators : DatabaseMigration
    {
        /// <summary>
        /// The locator files this migration under this parent hash; the migration whose
        /// ParentMigration equals Hash below runs after it.
        /// </summary>
        public override string ParentMigration { get { return "4854533F346F6030834333AC61ECE413"; } }
        public override string Hash { get { return "F04EE64943700BAE8663826AC853411E"; } }

        public override void ApplyMigration()
        {
            // SQLite does not enforce the 140 length on NVARCHAR. Under its affinity rules,
            // UNIQUEIDENTIFIER and BIT columns get NUMERIC affinity.
            Connection.Execute(@"
                CREATE TABLE IF NOT EXISTS 'MilestoneCompletionTimeRange'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'MilestoneCompletionIndicatorID' INTEGER,
                    'Description' NVARCHAR(140),
                    'Colour' INTEGER,
                    'StartRelationToTargetDate' INTEGER,
                    'StartUnitsFromTargetDate' INTEGER,
                    'StartTimeValue' INTEGER,
                    'EndRelationToTargetDate' INTEGER,
                    'EndUnitsFromTargetDate' INTEGER,
                    'EndTimeValue' INTEGER,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");

            // Links to a completion-information row and a target value by ID only;
            // ConsideredComplete is stored as a BIT column.
            Connection.Execute(@"
                CREATE TABLE IF NOT EXISTS 'MilestoneTaskCompletionIndicator'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'RecordDefinitionCompletionInformationID' INTEGER,
                    'TargetValueID' INTEGER,
                    'Description' NVARCHAR(140),
                    'Colour' INTEGER,
                    'ConsideredComplete' BIT,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");

            // Shares the start/end relation, unit and time-value columns with
            // MilestoneCompletionTimeRange, and adds BarColour, BarStart and BarEnd.
            Connection.Execute(@"
                CREATE TABLE IF NOT EXISTS 'ProgressTaskCompletionIndicator'
                (
                    'ID' INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
                    'RecordDefinitionCompletionInformationID' INTEGER,
                    'Description' NVARCHAR(140),
                    'BarColour' INTEGER,
                    'BarStart' INTEGER,
                    'BarEnd' INTEGER,
                    'StartRelationToTargetDate' INTEGER,
                    'StartUnitsFromTargetDate' INTEGER,
                    'StartTimeValue' INTEGER,
                    'EndRelationToTargetDate' INTEGER,
                    'EndUnitsFromTargetDate' INTEGER,
                    'EndTimeValue' INTEGER,
                    'SyncGuid' UNIQUEIDENTIFIER,
                    'SyncID' INTEGER
                );
            ");
        }
    }
}
