/*
 * Central record access: loads records and their detailed, simple, link and association view
 * models, counts records and splits them into sections for list display, lists attachment sync
 * items and their size, finds record IDs for searches and option group values, and rolls back
 * records and plan links.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core.Services
{
    public interface IRecordService
    {
        IEnumerable<RecordDefinition> AvailableRecordDefinitions { get; }
        DetailedRecordViewModel GetRecordViewModel(int id);
        DetailedRecordViewModel GetDetailedRecordViewModel(int id);
       
        RecordViewModel GetSimpleRecordViewModel(int id);
        IEnumerable<DetailedRecordViewModel> GetRecordViewModels(RecordSearchOptions options);
        IEnumerable<RecordViewModel> GetSimpleRecordViewModels(RecordSearchOptions options);
        IEnumerable<DetailedRecordViewModel> GetAllRecordViewModels();
        IEnumerable<DetailedRecordViewModel> GetPendingRecordViewModels();
        /// <summary>
        /// Rollback takes the whole Record, while RollbackPlanLink works from a record ID.
        /// </summary>
        void Rollback(Record record);
        void RollbackPlanLink(int recordID);
        int GetCount(RecordSearchOptions options);
        IEnumerable<RecordAttachmentSyncViewModel> GetRecordAttachmentSyncItems(RecordSearchOptions options);
        void DeleteAllAssociatedFilesForRecord(Record record);
        RecordLinkViewModel GetRecordLinkViewModel(int recordID);
        /// <summary>
        /// Section counts take RecordServiceOptions, while row counts and section headers take
        /// RecordSearchOptions; all three also take a RecordListDisplayType.
        /// </summary>
        int GetSectionCount(RecordServiceOptions recordServiceOptions, RecordListDisplayType displayType);
        int GetRowCount(int sectionId, RecordSearchOptions recordServiceOptions, RecordListDisplayType displayType);
        string GetSectionHeader(int sectionId, RecordSearchOptions options, RecordListDisplayType displayType);

        /// <summary>
        /// GetRecord returns the Record entity itself rather than a view model.
        /// </summary>
        Record GetRecord(int recordId);

        long GetRecordAttachmentSize(RecordSearchOptions recordSearchOptions);
        int GetAssociatedRecordsCountForField(WorkflowFormField formField, int recordID);
        IEnumerable<DetailedRecordViewModel> GetRecordFieldAssociatedRecords(RecordFieldAssociatedRecordParameters parameters);
        IEnumerable<RecordAssiciationViewModel> GetPendingRecordAssociationViewModels(int projectId);
        IEnumerable<int> GetRecordForOptionGroupValue(int optionGroupValue);
        IEnumerable<int> GetRecordIDs(RecordSearchOptions options);
    }
}
