namespace zallaLia.Mobile.Core.RemoteApi.Enrolement
{
    public class UserRegistrationResponse
    {
        /// <summary>
        /// Failure details come back in Message.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the authentication token that will be used for all app validation.
        /// </summary>
        public string AuthenticationToken { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int UserID { get; set; }

        public string Message { get; set; }
    }
}
