/*
 * Mutable description of a project's downloadable zip. It holds the server-side identity, location
 * and size, plus local state: whether the zip is available, whether it is already downloaded, and
 * where the zip file sits.
 */
namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class ProjectBinary
    {
        public int ProjectID { get; set; }
        public string ProjectName { get; set; }
        public string StorageKey { get; set; }
        public string StorageUrl { get; set; }
        public string ZipFilename { get; set; }
        public long FileSizeBytes { get; set; }

        public bool IsAvailable { get; set; }
        public bool IsDownloaded { get; set; }
        public string ZipFilePath { get; set; }
    }
}
