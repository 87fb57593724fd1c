/*
 * Event data for a finished project binary download: the project ID, the local zip path and the
 * file size in bytes, all set only by the constructor.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class BinaryDownloadedEventArgs : EventArgs
    {
        public int ProjectID { get; private set; }
        public string ZipPath { get; private set; }
        public long FileSizeBytes { get; private set; }

        public BinaryDownloadedEventArgs(int projectID, string zipPath, long fileSizeBytes)
        {
            ProjectID = projectID;
            ZipPath = zipPath;
            FileSizeBytes = fileSizeBytes;
        }
    }
}
