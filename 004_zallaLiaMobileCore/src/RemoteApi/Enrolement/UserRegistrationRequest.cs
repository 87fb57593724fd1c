/*
 * Registration payload that pairs the device token and version with the user's email address and
 * password.
 */
namespace zallaLia.Mobile.Core.RemoteApi.Enrolement
{
    public class UserRegistrationRequest
    {
        public string DeviceToken { get; set; }

        public string DeviceVersion { get; set; }

        public string EmailAddress { get; set; }

        public string Password { get; set; }
    }
}
