namespace zallaLia.Mobile.Core.Network
{
    /// <summary>
    /// Names the connection states that mean a call went through; Completed is the same as Success.
    /// </summary>
    public static class ApiConnectionState
    {
        public const ConnectionState Success = ConnectionState.Success;
        public const ConnectionState Completed = ConnectionState.Success;
    }

    /// <summary>
    /// The state an upload call reports when the server took it.
    /// </summary>
    public static class RemoteApiState
    {
        public const ConnectionState Success = ConnectionState.Success;
    }
}
