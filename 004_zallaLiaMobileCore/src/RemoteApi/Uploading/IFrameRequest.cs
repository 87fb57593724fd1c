/*
 * Carries one record's frame upload: workflow version, record ID, revision, frames, new plan
 * links, a unique mobile key and a BypassFrames flag.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.Network.Uploading;

namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    public interface IFrameRequest
    {
        int WorkflowVersionID { get; set; }

        int RecordID { get; set; }

        int Revision { get; set; }

        bool BypassFrames { get; set; }

        List<WorkflowFrame> Frames { get; set; }

        List<NewPlanLink> PlanLinks { get; set; }

        string UniqueMobileKey { get; set; }
    }
}
