using System.Collections.Generic;

namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    /// <summary>
    /// Per-record outcome returned by the sync service.
    /// </summary>
    public class SyncResponse
    {
        /// <summary>
        /// Used for odd cases (such as attachment record of
        /// issue) where the identifier could be 0
        /// </summary>
        public int? RecordID { get; set; }

        public SyncState State { get; set; }

        public string ErrorToken { get; set; }

        /// <summary>
        /// Ids of sub-records that succeeded, reported separately from the overall State.
        /// </summary>
        public List<int> SuccessfullSubRecordIds { get; set; }
    }
}
