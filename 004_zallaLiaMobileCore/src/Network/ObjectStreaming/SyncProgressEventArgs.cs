/*
 * Progress event data pairing a stage label with progress counts, from which PercentComplete is
 * read.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class SyncProgressEventArgs : EventArgs
    {
        #region Members

        public SyncProgressCounts Counts;

        #endregion

        #region Constructors

        internal SyncProgressEventArgs(string syncStageText, SyncProgressCounts syncCounts)
        {
            SyncStageText = syncStageText;
            Counts = syncCounts;
        }

        /// <summary>
        /// Sets only the record file count and total on Counts, leaving its other values at their
        /// defaults.
        /// </summary>
        internal SyncProgressEventArgs(string syncStageText, int recordFileCount, int recordFileTotal)
        {
            SyncStageText = syncStageText;
            Counts.RecordFileCount = recordFileCount;
            Counts.RecordFileTotal = recordFileTotal;
        }

        #endregion

        #region Properties

        public decimal PercentComplete
        {
            get { return Counts.PercentComplete; }
        }

        public string SyncStageText { get; set; }

        #endregion
    }
}
