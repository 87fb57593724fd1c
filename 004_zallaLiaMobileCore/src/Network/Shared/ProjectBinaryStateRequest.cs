/*
 * Asks for the binary state of one project, on behalf of the given credentials.
 */
using zallaLia.Mobile.Core.RemoteApi;

namespace zallaLia.Mobile.Core.Network.Shared
{
    public class ProjectBinaryStateRequest
    {
        public Credentials Credentials { get; set; }
        public int ProjectID { get; set; }
    }
}
