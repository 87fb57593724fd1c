/*
 * Contract for a record cache: processing records, rebuilding or clearing it, load and dashboard
 * flags, per-project info and the open-records set.
 */
using zallaLia.Mobile.Core.Data.Records;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Caching
{
    public interface IRecordCache
    {
        void ProcessRecord(Data.Records.Record record);

        void ProcessRecords(IEnumerable<int> recordIds);

        void RebuildCache();

        void Clear();

        bool IsLoaded { get; }

        bool IsDashboardUpToDate { get; set; }

        RecordCacheInfo GetRecordCacheInfo(int projectID);

        void EnsureRecordIsInOpenRecordsCache(int recordId);
    }
}
