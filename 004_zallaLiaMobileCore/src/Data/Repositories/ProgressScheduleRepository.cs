/*
 * Reads progress-schedule data from the user database: visible schedules of the session's current
 * project, their field and step definitions, and the records, fields, option values, completion
 * information and milestone ranges linked to them. Lookups by a single ID bind a ? parameter,
 * while lookups by a list write the integers into an IN (...) clause. Callers pass IDs taken from
 * earlier results to fetch the next level of related rows. It also rewrites
 * ProgressScheduleSearchedRecord, which pairs record sync IDs with a schedule's sync ID. The
 * delete empties the whole table and the insert adds all rows in one statement.
 */
using System.Collections.Generic;
using System.Linq;
using MoreLinq;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.ProgressScheduleViews;
using zallaLia.Mobile.Core.Data.Steps;
using zallaLia.Mobile.Core.Data.Tasks;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.Services;
using System.Text;

namespace zallaLia.Mobile.Core.Data.Repositories
{
    internal class ProgressScheduleRepository : IProgressScheduleRepository
    {
        private readonly IDataContext _dataContext;
        private readonly ISessionContext _sessionContext;

        public ProgressScheduleRepository(IDataContext dataContext, ISessionContext sessionContext)
        {
            _dataContext = dataContext;
            _sessionContext = sessionContext;
        }

        /// <summary>
        /// This needs _sessionContext.CurrentProject to be set, and only rows of that project with
        /// IsVisible = 1 are returned.
        /// </summary>
        public List<ProgressScheduleView> Get()
        {
            var query = @"
                SELECT * FROM ProgressScheduleView
                WHERE ProjectID = ? AND IsVisible = 1;
            ";

            return _dataContext.UserDatabaseConnection.Query<ProgressScheduleView>(
                query,
                _sessionContext.CurrentProject.ID
            );
        }

        public ProgressScheduleView Get(int id)
        {
            var query = @"
                SELECT * FROM ProgressScheduleView
                WHERE ID = ?;
            ";

            // SingleOrDefault gives null when no view has this ID and throws if more than one
            // does.
            return _dataContext.UserDatabaseConnection.Query<ProgressScheduleView>(
                query,
                id
            ).SingleOrDefault(); 
        }

        public List<ProgressScheduleRecordFieldDefinition> GetProgressScheduleRecordFieldDefinitions(int progressScheduleId)
        {
            // Fields hidden on mobile are left out by the IsVisibleOnMobile = 1 filter.
            var query = @"
                SELECT * FROM ProgressScheduleRecordFieldDefinition
                WHERE ProgressScheduleViewID = ? AND IsVisibleOnMobile = 1;
            ";

            return _dataContext.UserDatabaseConnection.Query<ProgressScheduleRecordFieldDefinition>(
                query,
                progressScheduleId
            );
        }

        public List<Record> GetRecords(int recordDefinitionId, List<int> syncIds)
        {
            // The sync IDs are written into the SQL text rather than bound, so syncIds 4 and 8
            // become SyncId IN (4, 8), while recordDefinitionId still binds to the single ?.
            var syncIdsAsString = string.Join(", ", syncIds.Select(si => si.ToString()));

            var query = @"
                SELECT * FROM Record
                WHERE RecordDefinitionID = ? AND SyncId IN (" + syncIdsAsString + @");
            ";

            return _dataContext.UserDatabaseConnection.Query<Record>(
                query,
                recordDefinitionId
            );
        }

        public List<RecordField> GetRecordsFields(List<int> recordsIds, List<int> recordFieldDefinitionsIds)
        {
            var recordsIdsAsString = string.Join(", ", recordsIds.Select(ri => ri.ToString()));
            var recordFieldDefinitionsIdsAsString = string.Join(", ", recordFieldDefinitionsIds.Select(rfdi => rfdi.ToString()));

            // Both filters must hold, so only fields that belong to one of the records and to one
            // of the listed definitions come back.
            var query = @"
                SELECT * FROM RecordField
                WHERE RecordID IN (" + recordsIdsAsString + @") AND RecordFieldDefinitionID IN (" + recordFieldDefinitionsIdsAsString + @");
            ";

            return _dataContext.UserDatabaseConnection.Query<RecordField>(
                query
            );
        }

        public List<RecordFieldOptionValue> GetRecordFieldsOptionValues(List<int> recordFieldsIds)
        {
            var recordFieldsIdsAsString = string.Join(", ", recordFieldsIds.Select(rfi => rfi.ToString()));

            var query = @"
                SELECT * FROM RecordFieldOptionValue
                WHERE RecordFieldID IN (" + recordFieldsIdsAsString + @");
            ";

            return _dataContext.UserDatabaseConnection.Query<RecordFieldOptionValue>(
                query
            );
        }

        /// <summary>
        /// Unlike the field definitions above, step definitions are not filtered by visibility.
        /// </summary>
        public List<ProgressScheduleStepDefinition> GetProgressScheduleStepDefinitions(int progressScheduleId)
        {
            var query = @"
                SELECT * FROM ProgressScheduleStepDefinition
                WHERE ProgressScheduleViewID = ?;
            ";

            return _dataContext.UserDatabaseConnection.Query<ProgressScheduleStepDefinition>(
                query,
                progressScheduleId
            );
        }

        public List<StepAssociation> GetStepAssociations(List<int> stepLinksIds)
        {
            // Step associations are selected by StepLinkID, with the IDs joined into the IN list
            // in the same way as the other list lookups.
            var stepLinksIdsAsString = string.Join(", ", stepLinksIds.Select(sli => sli.ToString()));

            var query = @"
                SELECT * FROM StepAssociation
                WHERE StepLinkID IN (" + stepLinksIdsAsString + @");
            ";

            return _dataContext.UserDatabaseConnection.Query<StepAssociation>(
                query
            );
        }

        /// <summary>
        /// Unlike the overload above, this one matches records by primary ID and applies no
        /// record-definition filter.
        /// </summary>
        public List<Record> GetRecords(List<int> recordsIds)
        {
            var recordsIdsAsString = string.Join(", ", recordsIds.Select(ri => ri.ToString()));

            var query = @"
                SELECT * FROM Record
                WHERE ID IN (" + recordsIdsAsString + @");
            ";

            return _dataContext.UserDatabaseConnection.Query<Record>(
                query
            );
        }

        public List<RecordDefinitionCompletionInformation> GetRecordDefinitionCompletionInformations(List<int> recordDefinitionsIds)
        {
            var recordDefinitionsIdsAsString = string.Join(", ", recordDefinitionsIds.Select(rdi => rdi.ToString()));

            var query = @"
                SELECT * FROM RecordDefinitionCompletionInformation
                WHERE RecordDefinitionID IN (" + recordDefinitionsIdsAsString + @");
            ";

            return _dataContext.UserDatabaseConnection.Query<RecordDefinitionCompletionInformation>(
                query
            );
        }

        /// <summary>
        /// Views are matched by RecordDefinitionID, the same key used for completion information
        /// just above.
        /// </summary>
        public List<RecordDefinitionView> GetRecordDefinitionViews(List<int> recordDefinitionsIds)
        {
            var recordDefinitionsIdsAsString = string.Join(", ", recordDefinitionsIds.Select(rdi => rdi.ToString()));

            var query = @"
                SELECT * FROM RecordDefinitionView
                WHERE RecordDefinitionID IN (" + recordDefinitionsIdsAsString + @");
            ";

            return _dataContext.UserDatabaseConnection.Query<RecordDefinitionView>(
                query
            );
        }

        public void DeleteProgressSchedulesSearchedRecords()
        {
            // There is no WHERE clause, so searched records of every schedule are removed, not
            // just one.
            var query = @"
                DELETE FROM ProgressScheduleSearchedRecord;
            ";

            _dataContext.UserDatabaseConnection.Execute(query);
        }

        public void InsertProgressScheduleSearchedRecords(int progressScheduleSyncId, List<int> searchedRecordsSyncIds)
        {
            // An empty list returns early, since the statement built below needs at least one row
            // tuple.
            if (searchedRecordsSyncIds != null && searchedRecordsSyncIds.Count == 0)
            {
                return;
            }

            var statement = new StringBuilder(@"
                INSERT INTO ProgressScheduleSearchedRecord
                    (RecordSyncID, ProgressScheduleViewSyncID)
                VALUES
            ");

            // Each sync ID adds one tuple paired with the schedule's sync ID, so IDs 5 and 9 with
            // schedule 2 append (5, 2),(9, 2),.
            foreach (var recordSyncId in searchedRecordsSyncIds)
            {
                statement.AppendFormat(
                    string.Format(@"({0}, {1}),", recordSyncId, progressScheduleSyncId)
                );
            }

            // This replaces the trailing comma left by the loop with the statement terminator,
            // giving ...(9, 2);.
            statement[statement.Length - 1] = ';';

            var query = statement.ToString();

            _dataContext.UserDatabaseConnection.Execute(query);
        }

        /// <summary>
        /// It filters on the schedule's sync ID, the same value the insert above writes as
        /// ProgressScheduleViewSyncID.
        /// </summary>
        public List<ProgressScheduleSearchedRecord> GetProgressScheduleSearchedRecords(int progressScheduleSyncId)
        {
            var query = @"
                SELECT * FROM ProgressScheduleSearchedRecord
                WHERE ProgressScheduleViewSyncID = ?;
            ";

            return _dataContext.UserDatabaseConnection.Query<ProgressScheduleSearchedRecord>(
                query,
                progressScheduleSyncId
            );
        }

        /// <summary>
        /// This lookup and the milestone lookup below share one shape: they return every indicator
        /// tied to one completion-information ID, bound as a parameter.
        /// </summary>
        public List<ProgressTaskCompletionIndicator> GetProgressTaskCompletionIndicators(int recordDefinitionCompletionInformationId)
        {
            var query = @"
                SELECT * FROM ProgressTaskCompletionIndicator
                WHERE RecordDefinitionCompletionInformationID = ?;
            ";

            return _dataContext.UserDatabaseConnection.Query<ProgressTaskCompletionIndicator>(
                query, recordDefinitionCompletionInformationId
            );
        }

        public List<MilestoneTaskCompletionIndicator> GetMilestoneTaskCompletionIndicators(int recordDefinitionCompletionInformationId)
        {
            var query = @"
                SELECT * FROM MilestoneTaskCompletionIndicator
                WHERE RecordDefinitionCompletionInformationID = ?;
            ";

            return _dataContext.UserDatabaseConnection.Query<MilestoneTaskCompletionIndicator>(
                query, recordDefinitionCompletionInformationId
            );
        }

        public List<MilestoneCompletionTimeRange> GetMilestoneCompletionTimeRanges(List<int> milestoneTaskCompletionIndicatorsIds)
        {
            // The indicator IDs are matched against MilestoneCompletionIndicatorID, so IDs 1 and 2
            // give IN (1, 2).
            var milestoneTaskCompletionIndicatorsIdsAsString = string.Join(
                ", ",
                milestoneTaskCompletionIndicatorsIds.Select(mtcii => mtcii.ToString())
            );

            var query = @"
                SELECT * FROM MilestoneCompletionTimeRange
                WHERE MilestoneCompletionIndicatorID IN (" + milestoneTaskCompletionIndicatorsIdsAsString + @");
            ";

            return _dataContext.UserDatabaseConnection.Query<MilestoneCompletionTimeRange>(
                query
            );
        }
    }
}
