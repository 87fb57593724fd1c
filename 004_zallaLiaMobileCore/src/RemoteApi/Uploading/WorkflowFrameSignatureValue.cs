namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
	/// <summary>
	/// Represents the most basic value entered by
	/// a user that needs to be saved to the frame,
	/// this can be enriched in future many times over
	/// </summary>
	public class WorkflowFrameSignatureValue
	{
		public string Key { get; set; }
		public string Value { get; set; }
		/// <summary>
		/// Key of the stored signature file that goes with this value.
		/// </summary>
		public string StorageKey { get; set; }
	}
}
