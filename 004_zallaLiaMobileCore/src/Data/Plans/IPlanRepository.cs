/*
 * Internal plan repository adding a check for whether a project has plans.
 */
namespace zallaLia.Mobile.Core.Data.Plans
{
	internal interface IPlanRepository : IRepository<Plan>
	{
		bool ProjectHasPlans(int projectID);
	}
}
