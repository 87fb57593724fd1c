/*
 * Checks whether a project binary exists and downloads it, reporting progress, completion and
 * exceptions through standard EventHandler events. CheckForProjectBinary answers through a
 * callback, while StartAsync returns a Task the caller can await.
 */
using System;
using System.Threading.Tasks;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public interface IProjectBinaryDownloader
    {
        event EventHandler<BinaryProgressEventArgs> DownloadProgress;
        event EventHandler<BinaryDownloadedEventArgs> Downloaded;

        event EventHandler<BinaryExceptionEventArgs> Exception;

        void CheckForProjectBinary(int projectID, Action<ProjectBinary> completeAction);
        Task StartAsync(ProjectBinary projectBinary);

        long SyncDelta { get; set; }
        bool BinaryAvailable { get; set; }
    }
}
