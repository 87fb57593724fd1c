/*
 * Device token, authentication token and app type, sent with requests that need credentials.
 */
namespace zallaLia.Mobile.Core.RemoteApi
{
    public class Credentials
    {
        public string DeviceToken { get; set; }
        public string AuthenticationToken { get; set; }

        public int AppType { get; set; }
    }
}
