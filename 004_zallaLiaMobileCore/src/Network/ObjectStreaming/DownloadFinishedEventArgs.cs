/*
 * Event data giving the number of file downloads that failed.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class DownloadFinishedEventArgs:EventArgs
    {
        public int FailedFileDownloadCount { get; set; }
    }
}
