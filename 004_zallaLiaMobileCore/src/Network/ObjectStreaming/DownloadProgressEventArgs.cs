/*
 * Event data saying whether a download has started and how many items are done out of the total.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class DownloadProgressEventArgs:EventArgs
    {
        public bool DownloadStarted { get; set; }
        public int ItemTotal { get; set; }
        public int ItemCount { get; set; }
    }
}
