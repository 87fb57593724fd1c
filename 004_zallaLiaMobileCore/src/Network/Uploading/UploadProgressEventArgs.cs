/*
 * Progress data giving the records processed so far out of the records queued.
 */
using System;

namespace zallaLia.Mobile.Core.Network.Uploading
{
    public class UploadProgressEventArgs : EventArgs
    {
        public int RecordCount { get; set; }
        public int RecordsProcessed { get; set; }
    }
}
