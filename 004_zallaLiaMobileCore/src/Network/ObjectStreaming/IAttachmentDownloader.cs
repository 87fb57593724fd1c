/*
 * Queues file attachments for download and reports stop, exceptions, per-file progress and
 * completion through events. Attachments are handed over with Enqueue, and Start, ForceStop and
 * StopWhenReady control the run. Settable flags choose record-file downloading, resyncing,
 * all-user status changes and forced downloads, and ErrorState exposes an error flag.
 */
using zallaLia.Mobile.Core.Threading;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public delegate void AttachmentDownloaderProgress(object sender, AttachmentProgressEventArgs args);
    public delegate void AttachmentDownloaded(object sender, AttachmentDownloadedEventArgs args);

    public interface IAttachmentDownloader
    {
        event ThreadQueueStoppedEvent Stopped;
        event ThreadQueueException Exception;
        event AttachmentDownloaderProgress DownloadProgress;
        event AttachmentDownloaded Downloaded;

        void Enqueue(IFileAttachment attachment);
        void Start();
        void ForceStop();
        void StopWhenReady();
        void ClearDownloadedFiles();

        bool DownloadRecordFiles { get; set; }
        bool ResyncRecordFiles { get; set; }
        bool ChangeStatusForAllUsers { get; set; }
        
        bool ForceDownload { get; set; } 
        bool ErrorState { get; set; }
    }
}
