/*
 * Sync state answer giving an object count, a file size in bytes and the response state.
 */
using zallaLia.Mobile.Core.RemoteApi;

namespace zallaLia.Mobile.Core.Network.Shared
{
    public class SyncStateResult : IStateResult
    {
        public int ObjectCount { get; set; }
        public ulong FileSize { get; set; }
        public ResponseState State { get; set; }
    }
}
