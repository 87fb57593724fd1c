/*
 * Request for a project's sync state, sending credentials, the project ID, a delta and a protocol
 * version.
 */
using zallaLia.Mobile.Core.RemoteApi;

namespace zallaLia.Mobile.Core.Network.Shared
{
    public class SyncStateRequest
    {
        public Credentials Credentials { get; set; }
        public int ProjectID { get; set; }
        public int Delta { get; set; }
        public int ProtocolVersion { get; set; }
    }
}
