/*
 * A plain data holder pairing a key and value with hyperlink text.
 */
namespace zallaLia.RemoteApi.Uploading
{
	public class WorkflowFrameHyperlinkValue
	{
		public string Key { get; set; }

		public string Value { get; set; }

		public string HyperlinkText { get; set; }
	}
}
