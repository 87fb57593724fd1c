/*
 * Describes a downloadable file: its URL, storage key, two thumbnail URLs, a long file size and
 * whether it is already downloaded, all settable.
 */
namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public interface IFileAttachment
    {
        string Url { get; set; }
        string StorageKey { get; set; }
        string ThumbnailUrl { get; set; }
        string LargeThumbnailUrl { get; set; }
        long FileSize { get; set; }
        bool IsDownloaded { get; set; }
    }
}
