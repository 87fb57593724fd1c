/*
 * Progress counters and timestamps for the phases of a sync: binary download, binary install,
 * database transactions, and record files, plans and assets. Computed properties turn them into an
 * overall percentage, percentages for each phase, display strings and time spent. It is a struct,
 * so each copy keeps its own values and does not see updates made to another copy.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public struct SyncProgressCounts
    {
        public bool DisplayCounts { get; set; }

        public long BinaryDownloadBytesTotal { get; set; }
        public long BinaryDownloadBytesRead { get; set; }
        public long BinaryInstallBytesTotal { get; set; }
        public long BinaryInstallBytesRead { get; set; }
        public int DbTran1PercentOfTotal { get; set; }
        public int DbTranTotal { get; set; }
        public decimal DbTranCount { get; set; }
        public int RecordFileTotal { get; set; }
        public int RecordFileCount { get; set; }
        public int PlanTotal { get; set; }
        public int PlanCount { get; set; }
        public int AssetTotal { get; set; }
        public int AssetCount { get; set; }
        public bool DbTranCountsRetrieved { get; set; }
        public bool PlanAssetCountsRetrieved { get; set; }

        public DateTime BinarySyncStartTime { get; set; }
        public DateTime BinarySyncEndTime { get; set; }
        public TimeSpan BinarySyncTimeTaken { get { return _getTimeTaken(BinarySyncStartTime, BinarySyncEndTime); } }
        public DateTime DbTranStartTime { get; set; }
        public DateTime DbTranEndTime { get; set; }
        public TimeSpan DbTranTimeTaken { get { return _getTimeTaken(DbTranStartTime, DbTranEndTime); } }
        public DateTime PlanAssetStartTime { get; set; }
        public DateTime PlanAssetEndTime { get; set; }
        public TimeSpan PlanAssetTimeTaken { get { return _getTimeTaken(PlanAssetStartTime, PlanAssetEndTime); } }

        public int TotalRecordsCount { get; set; }
        public int InsertedRecordsCount { get; set; }

        /// <summary>
        /// The binary download fills 0–20 and the install fills 20–25. The install branch replaces
        /// the download value, because once installing starts the download counts as finished.
        /// Database transactions then add whatever remains up to 50, and files, plans and assets
        /// add the last 50. For example, 500 of 1000 download bytes gives 10, 100 of 200
        /// transactions adds 25 × 0.5 = 12.5, and with no file totals the result is 22.5.
        /// </summary>
        public decimal PercentComplete
        {
            get
            {
                decimal percentageComplete = default(decimal);
                int binaryStepsCompleted = 0;

                // Determine percentage of download
                if (BinaryDownloadBytesTotal > 0)
                {
                    binaryStepsCompleted = 25;
                    percentageComplete = (new decimal(20) / BinaryDownloadBytesTotal) * BinaryDownloadBytesRead;
                }

                if (BinaryInstallBytesTotal > 0)
                {
                    binaryStepsCompleted = 25;
                    percentageComplete = new decimal(20) + ((new decimal(5) / BinaryInstallBytesTotal) * BinaryInstallBytesRead);
                }

                if (DbTranTotal > 0)
                {
                    // When the counts are equal the remaining share is added exactly, with no
                    // rounding from the division.
                    if (DbTranCount == DbTranTotal)
                    {
                        percentageComplete += (50 - binaryStepsCompleted);
                    }
                    else
                    {
                        percentageComplete += (decimal)(50 - binaryStepsCompleted) / DbTranTotal * DbTranCount;
                    }
                }
                else if (DbTranTotal == 0 && DbTranCountsRetrieved)
                {
                    percentageComplete += (50 - binaryStepsCompleted);
                }

                int finishedDbCount = RecordFileCount + PlanCount + AssetCount;
                int dbDenominator = RecordFileTotal + PlanTotal + AssetTotal;

                // Files, plans and assets are pooled into one fraction, so each item carries the
                // same weight whatever its kind.
                if (dbDenominator > 0)
                {
                    percentageComplete = percentageComplete + ((new decimal(50) / dbDenominator) * finishedDbCount);
                }
                return percentageComplete;
            }
        }
        public decimal BinaryDownloadPercentComplete { get { return _getPercComplete(BinaryDownloadBytesRead, BinaryDownloadBytesTotal); } }
        public decimal BinaryInstallPercentComplete { get { return _getPercComplete(BinaryInstallBytesRead, BinaryInstallBytesTotal); } }
        /// <summary>
        /// DbTranCount is a decimal and is cast to long, which drops any fraction: 12.7 counts as
        /// 12.
        /// </summary>
        public decimal DbTranPercentComplete { get { return _getPercComplete((long)DbTranCount, DbTranTotal); } }
        public decimal RecordPercentComplete { get { return _getPercComplete(RecordFileCount, RecordFileTotal); } }
        public decimal PlanPercentComplete { get { return _getPercComplete(PlanCount, PlanTotal); } }
        public decimal AssetPercentComplete { get { return _getPercComplete(AssetCount, AssetTotal); } }

        public string BinaryDownloadPercentCompleteFormatted { get { return _getPercFormatted(BinaryDownloadPercentComplete, true); } }
        public string BinaryInstallPercentCompleteFormatted { get { return _getPercFormatted(BinaryInstallPercentComplete, true); } }
        public string DbTranPercentCompleteFormatted { get { return _getPercFormatted(DbTranPercentComplete); } }
        public string RecordPercentCompleteFormatted { get { return _getPercFormatted(RecordPercentComplete); } }
        public string PlanPercentCompleteFormatted { get { return _getPercFormatted(PlanPercentComplete, true); } }
        public string AssetPercentCompleteFormatted { get { return _getPercFormatted(AssetPercentComplete, true); } }

        /// <summary>
        /// A total of zero means there is nothing to do, so it counts as 100. Otherwise the result
        /// is 100 / total × count; for example, 3 of 8 gives 37.5.
        /// </summary>
        private decimal _getPercComplete(long count, long total)
        {
            decimal percent = 0.00M;
            if (total == 0)
            {
                percent = 100M;
            }
            else
            {
                percent = (100M / total) * count;
            }
            return percent;
        }

        /// <summary>
        /// Shows one decimal place, such as "37.5%", unless the value is exactly 0 or 100 or
        /// wholeNumber is set. In those cases it rounds to an integer, so 37.4 shows as "37%".
        /// </summary>
        private string _getPercFormatted(decimal percentComplete, bool wholeNumber = false)
        {
            string format = $"{percentComplete:0.0}%";
            if (percentComplete == decimal.Zero || percentComplete == 100 || wholeNumber)
            {
                format = $"{percentComplete:0}%";
            }

            return format;
        }

        /// <summary>
        /// The DateTime properties always arrive with a value, so DateTime.MinValue is what marks
        /// "not set". An unset start gives zero. An unset end measures up to DateTime.Now, so the
        /// time keeps growing while that phase runs.
        /// </summary>
        private TimeSpan _getTimeTaken(DateTime? startTime, DateTime? endTime)
        {
            if (!startTime.HasValue || startTime.Value == DateTime.MinValue)
            {
                return TimeSpan.Zero;
            }
            // If only one download has been finished so far...
            //     download will be complete, install still in progress
            if (!endTime.HasValue || endTime.Value == DateTime.MinValue)
            {
                endTime = DateTime.Now;
            }
            return (endTime.Value - startTime.Value);
        }
    }
}
