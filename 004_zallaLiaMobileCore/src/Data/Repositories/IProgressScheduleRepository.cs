/*
 * Data access for progress schedule views. It loads schedules with their record field and step
 * definitions, and the records, fields and option values they cover. It also loads step
 * associations, completion information and indicators, and milestone time ranges. Most lookups
 * take lists of IDs and return lists.
 */
using zallaLia.Mobile.Core.Data.ProgressScheduleViews;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Steps;
using zallaLia.Mobile.Core.Data.Tasks;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Repositories
{
	public interface IProgressScheduleRepository
	{
		List<ProgressScheduleView> Get();

		ProgressScheduleView Get(int id);

		List<ProgressScheduleRecordFieldDefinition> GetProgressScheduleRecordFieldDefinitions(int progressScheduleId);

		/// <summary>
		/// Filters by record definition and by sync IDs, unlike the overload below, which takes
		/// record IDs.
		/// </summary>
		List<Record> GetRecords(int recordDefinitionId, List<int> syncIds);

		List<RecordField> GetRecordsFields(List<int> recordsIds, List<int> recordFieldDefinitionsIds);

		List<RecordFieldOptionValue> GetRecordFieldsOptionValues(List<int> recordFieldsIds);

		List<ProgressScheduleStepDefinition> GetProgressScheduleStepDefinitions(int progressScheduleId);

		List<StepAssociation> GetStepAssociations(List<int> stepLinksIds);

		List<Record> GetRecords(List<int> recordsIds);

		List<RecordDefinitionCompletionInformation> GetRecordDefinitionCompletionInformations(List<int> recordDefinitionsIds);

		List<RecordDefinitionView> GetRecordDefinitionViews(List<int> recordDefinitionsIds);

		/// <summary>
		/// Delete clears the stored searched records. Insert adds a schedule's sync ID with its
		/// searched records' sync IDs, and GetProgressScheduleSearchedRecords reads them back.
		/// </summary>
		void DeleteProgressSchedulesSearchedRecords();

		void InsertProgressScheduleSearchedRecords(int progressScheduleSyncId, List<int> searchedRecordsSyncIds);

		List<ProgressScheduleSearchedRecord> GetProgressScheduleSearchedRecords(int progressScheduleSyncId);

		List<ProgressTaskCompletionIndicator> GetProgressTaskCompletionIndicators(int recordDefinitionCompletionInformationId);

		List<MilestoneTaskCompletionIndicator> GetMilestoneTaskCompletionIndicators(int recordDefinitionCompletionInformationId);

		List<MilestoneCompletionTimeRange> GetMilestoneCompletionTimeRanges(List<int> milestoneTaskCompletionIndicatorsIds);
	}
}
