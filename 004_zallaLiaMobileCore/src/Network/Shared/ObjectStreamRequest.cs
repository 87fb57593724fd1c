/*
 * Request for streaming a project's objects, carrying credentials, a delta, a protocol version and
 * a sync mode.
 */
using zallaLia.Mobile.Core.RemoteApi;

namespace zallaLia.Mobile.Core.Network.Shared
{
    public class ObjectStreamRequest
    {
        public Credentials Credentials { get; set; }
        public int ProjectID { get; set; }
        public int Delta { get; set; }
        public int ProtocolVersion { get; set; }
        public SyncMode SyncMode { get; set; }
        /// <summary>
        /// Mode exposes SyncMode as its underlying integer value and has no setter of its own.
        /// </summary>
        public int Mode
        {
            get { return (int)SyncMode; }
        }
    }
}
