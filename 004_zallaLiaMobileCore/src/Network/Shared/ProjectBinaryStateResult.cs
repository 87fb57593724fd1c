/*
 * Server answer describing one project's binary: its name, storage key and URL, size and
 * availability. It also carries the response state that IStateResult requires.
 */
using zallaLia.Mobile.Core.RemoteApi;

namespace zallaLia.Mobile.Core.Network.Shared
{
    public class ProjectBinaryStateResult : IStateResult
    {
        public int ProjectID { get; set; }
        public string ProjectName { get; set; }
        public string StorageKey { get; set; }
        public string StorageUrl { get; set; }
        public long FileSizeBytes { get; set; }
        public bool IsAvailable { get; set; }
        public ResponseState State { get; set; }
    }
}
