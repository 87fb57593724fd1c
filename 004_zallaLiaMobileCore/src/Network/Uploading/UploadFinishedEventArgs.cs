/*
 * Event data for the end of an upload run: the per-record outcomes, including sub-records, and the
 * number of files uploaded successfully.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Network.Uploading
{
    public class UploadFinishedEventArgs : System.EventArgs
    {
        public IEnumerable<ProcessedRecord> ProcessedRecords { get; private set; }
        public int FilesUploadedCount { get; private set; }

        /// <summary>
        /// The constructor is internal, so only code in this assembly creates these arguments. The
        /// collection is stored as passed.
        /// </summary>
        internal UploadFinishedEventArgs(IEnumerable<ProcessedRecord> processedRecords, int numberOfProcessedFiles)
        {
            ProcessedRecords = processedRecords;
            FilesUploadedCount = numberOfProcessedFiles;
        }
    }
}
