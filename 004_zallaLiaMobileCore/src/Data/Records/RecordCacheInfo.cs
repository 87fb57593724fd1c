/*
 * Plain holder that pairs a project ID with a sync delta.
 */
using SQLite;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class RecordCacheInfo
    {
        public int ProjectID { get; set; }
        public int SyncDelta { get; set; }
    }
}
