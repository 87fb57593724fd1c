/*
 * Fetches plan links for an object ID or a single link by plan link ID, and finds the workflow ID
 * behind a plan link.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.Data.Plans;

namespace zallaLia.Mobile.Core.Services
{
    public interface IPlanLinkService
    {
        List<PlanLink> GetPlanLinks(int objectID);

        int WorkflowIDFromPlanLink(int planLinkID);

        PlanLink GetPlanLink(int planLinkID);
    }
}
