/*
 * Classifies how an API call ended; Success is 0, so an unset value of this type reads as Success.
 */
namespace zallaLia.Mobile.Core.Network
{
    public enum ConnectionState
    {
        Success,
        NetworkError,
        ServerError,
        ServerException,
        OtherError
    }
}
