/*
 * Login payload holding an email address, a password and a device token.
 */
namespace zallaLia.Mobile.Core.Network.Shared
{
    public class UserAuthenticationRequest
    {
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public string DeviceToken { get; set; }
    }
}
