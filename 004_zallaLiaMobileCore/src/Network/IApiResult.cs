/*
 * Common outcome shape for API results: a ConnectionState plus an error message, both settable.
 */
namespace zallaLia.Mobile.Core.Network
{
    public interface IApiResult
    {
        ConnectionState ConnectionState { get; set; }
        string ErrorMessage { get; set; }
    }
}
