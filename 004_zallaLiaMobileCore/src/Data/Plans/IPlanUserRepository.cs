/*
 * Plan visibility per user: adds or removes PlanUser entries in bulk and checks one user against
 * one plan.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Plans
{
	public interface IPlanUserRepository : IRepository<PlanUser>
	{
		void AddViewablePlans(IEnumerable<PlanUser> planUsers);
		void DeleteNotViewablePlans(IEnumerable<PlanUser> planUsers);
        bool CanBeViewed(int userId, int planId);
	}
}
