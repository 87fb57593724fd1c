using System.Collections.Generic;
using zallaLia.RemoteApi.Uploading;

namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
	/// <summary>
	/// Represents a single frame ready to be auto-post
	/// by the workflow engine, the frame is represented
	/// as a collection of key:value pairs that are used by
	/// the Result to post back and process
	/// </summary>
	public class WorkflowFrame
    {
		/// <summary>
		/// Position of this frame among the frames being posted.
		/// </summary>
		public int Order { get; set; }
		public List<WorkflowFrameValue> Values { get; set; }
		public List<WorkflowFrameSignatureValue> SignatureValues { get; set; }
		public List<WorkflowFrameHyperlinkValue> HyperlinkValues { get; set; }
	}
}
