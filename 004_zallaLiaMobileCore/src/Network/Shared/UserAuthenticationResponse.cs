/*
 * Login answer that only reports whether authentication succeeded.
 */
namespace zallaLia.Mobile.Core.Network.Shared
{
    public class UserAuthenticationResponse
    {
        public bool Success { get; set; }
    }
}
