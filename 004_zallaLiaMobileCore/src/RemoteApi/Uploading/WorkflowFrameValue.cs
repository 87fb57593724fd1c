using System.Collections.Generic;
using zallaLia.Mobile.Core.Network.Uploading;

namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    /// <summary>
    /// Represents the most basic value entered by
    /// a user that needs to be saved to the frame,
    /// this can be enriched in future many times over
    /// </summary>
    public class WorkflowFrameValue
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public bool Locked { get; set; }

        /// <summary>
        /// Nested frame requests attached to this value.
        /// </summary>
        public List<FrameUploadRequest> FrameRequests { get; set; }
    }
}
