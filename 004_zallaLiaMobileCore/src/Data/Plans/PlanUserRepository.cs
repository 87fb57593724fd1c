/*
 * Keeps track of which plans each user can view as PlanUser rows, by adding missing pairs,
 * deleting given pairs and checking whether a pair exists.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Repositories;

namespace zallaLia.Mobile.Core.Data.Plans
{
    internal class PlanUserRepository : SqliteRepository<PlanUser>, IPlanUserRepository
    {
        private readonly IDataContext _context;

        public PlanUserRepository(IDataContext context)
            : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Existing rows are read once before the loop, so a pair already stored is skipped. The
        /// snapshot is not updated as rows are saved, so a new pair that appears twice in the input
        /// is saved twice.
        /// </summary>
        public void AddViewablePlans(IEnumerable<PlanUser> planUsers)
        {
            var previouslyViewablePlansThatAreStillViewable = All.ToList();
            foreach (var planUser in planUsers)
            {
                var lamePlanUser = planUser;
                if (!previouslyViewablePlansThatAreStillViewable.Any(x => x.UserID == lamePlanUser.UserID && x.PlanID == lamePlanUser.PlanID))
                {
                    Save(planUser);
                }
            }
        }

        /// <summary>
        /// Deletes by the plan and user pair rather than by row ID, so every row with that pair is
        /// removed, using one statement per item.
        /// </summary>
        public void DeleteNotViewablePlans(IEnumerable<PlanUser> planUsers)
        {
            foreach (var planUser in planUsers)
            {
                var query = "DELETE FROM PlanUser WHERE PlanID = ? AND UserID = ?";
                _context.UserDatabaseConnection.Execute(query, planUser.PlanID, planUser.UserID);
            }
        }

        /// <summary>
        /// True only when some stored row has both the given plan id and the given user id.
        /// </summary>
        public bool CanBeViewed(int userId, int planId)
        {
            return All.Any(x => x.PlanID == planId && x.UserID == userId);
        }
    }
}
