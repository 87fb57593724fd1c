/*
 * Request body that carries only the device credentials for the debug state call.
 */
using zallaLia.Mobile.Core.RemoteApi;

namespace zallaLia.Mobile.Core.Network
{
    public class DebugStateRequest
    {
        public Credentials Credentials { get; set; }
    }
}
