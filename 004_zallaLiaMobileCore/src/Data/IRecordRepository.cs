/*
 * Record repository adding pending-record queries, optionally per project, and cleanup of
 * placeholders, frames, uploaded files and plan links. It also returns one record's field search
 * values for FieldsSearchDataStore, adds field associations between records and flags a record for
 * sync.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data
{
    public interface IRecordRepository : IRepository<Record>
    {
        IEnumerable<Record> GetPendingRecords(int? projectID = null);
        void DeletePlaceholder(Record record);
        void RemoveFrames(Record record);
        void ClearUploadedFiles(Record record);
        void ClearPlanLink(int recordID);
        IEnumerable<FieldSearchData> GetFieldSearchValues(int recordId);
        RecordFieldAssociatedRecord AddAssociation(int parentRecordID, int childRecordID, int workflowFormFieldID);
        IEnumerable<RecordFieldAssociatedRecord> GetRecordFieldAssociatedRecordsForField(int recordFieldID);
        void UpdateRecordRequiresSync(int recordID);
    }
}
