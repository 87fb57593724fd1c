namespace zallaLia.Mobile.Core.Network
{
    /// <summary>
    /// Basic response wrapper for downloading a stream
    /// from the remote API
    /// </summary>
    public interface IApiResult
    {
        ConnectionState ConnectionState { get; set; }

        string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Returns downloaded json models
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
	public class ApiResult<TModel> : IApiResult
	{
		public ConnectionState ConnectionState { get; set; }

		public string ErrorMessage { get; set; }

		/// <summary>
		/// Only code in this assembly can set Response; outside callers read it.
		/// </summary>
		public TModel Response { get; internal set; }
	}

    /// <summary>
    /// Returns the downloaded raw bytes
    /// </summary>
	public class StreamResult : IApiResult
	{
        /// <summary>
        /// Raw downloaded bytes, with no JSON parsing applied.
        /// </summary>
        public System.IO.Stream Stream { get; set; }

		public ConnectionState ConnectionState { get; set; }

		public string ErrorMessage { get; set; }
    }
}
