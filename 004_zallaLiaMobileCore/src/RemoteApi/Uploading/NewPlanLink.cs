/*
 * A position, given as X and Y coordinates, on the plan named by PlanID.
 */
namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    public class NewPlanLink
    {
        public double XLocation { get; set; }

        public double YLocation { get; set; }

        public int PlanID { get; set; }
    }
}
