/*
 * Uploads queued record attachments and reports download progress and completion through delegates
 * that take only an args object, with no sender; it declares its own PropertyChanged event.
 */
using zallaLia.Mobile.Core.ViewModels;
using System.ComponentModel;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public delegate void DownloadFinishedEvent(DownloadFinishedEventArgs args);
    public delegate void DownloadProgressEvent(DownloadProgressEventArgs args);

    public interface IAttachmentSynchroniser
    {
        bool IsProcessing { get; }

        void Start();
        /// <summary>
        /// Being params, this accepts any number of records; a call with none passes an empty
        /// array.
        /// </summary>
        void EnqueueUpload(params RecordAttachmentSyncViewModel[] records);

        event DownloadFinishedEvent DownloadFinished;
        event DownloadProgressEvent DownloadProgress;

        void ForceStop();
        event PropertyChangedEventHandler PropertyChanged;
    }
}
