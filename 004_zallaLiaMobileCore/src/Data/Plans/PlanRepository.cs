/*
 * Extends the generic SQLite repository for plans with a check of whether a project has any plan
 * rows.
 */
using System.Linq;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.Extensions;
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.Annotations;

namespace zallaLia.Mobile.Core.Data.Plans
{
    internal class PlanRepository : SqliteRepository<Plan>, IPlanRepository
    {
        public PlanRepository(IDataContext context) : base(context) {}

        public bool ProjectHasPlans(int projectID)
        {
            // COUNT always returns exactly one row, which Single takes. The PlanCount alias maps
            // onto the private ProjectPlanCount class, and the brackets quote the Plan table name.
            var result = Context.UserDatabaseConnection.Query<ProjectPlanCount>(@"
                                SELECT COUNT(ID) AS PlanCount
                                FROM [Plan]
                                WHERE [Plan].ProjectID = ?
                            ", projectID).Single();

            return result.PlanCount > 0;
        }

        private class ProjectPlanCount
        {
            public int PlanCount { get; [UsedImplicitly] set; }
        }
    }
}
