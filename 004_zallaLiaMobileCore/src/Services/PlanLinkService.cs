/*
 * Reads plan-link rows from the active user database. It can return the links attached to a
 * record, the workflow reached from one link, or one link by its ID. Each method runs a
 * parameterized SQL query through the connection that IDataContext currently exposes, so results
 * follow whichever user database is active when the method is called.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;

namespace zallaLia.Mobile.Core.Services
{
    internal class PlanLinkService : IPlanLinkService
    {
        private readonly IDataContext _dataContext;

        public PlanLinkService(IDataContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// The argument is matched against PlanLink.RecordID. The WHERE clause fixes RecordID and
        /// the GROUP BY groups on that same column, so the query returns at most one row. The list
        /// therefore holds zero or one link.
        /// </summary>
        public List<PlanLink> GetPlanLinks(int objectID)
        {
            var query = @"
                                                    SELECT
                                                        PlanLink.ID,
                                                        PlanLink.RecordID,
                                                        PlanLink.XLocation,
                                                        PlanLink.YLocation,
                                                        PlanLink.PlanID 

                                                        FROM
                                                        PlanLink

                                                        WHERE

                                                        PlanLink.RecordID = ?
                                                        GROUP BY PlanLink.RecordID
                                                ";

            return _dataContext.UserDatabaseConnection.Query<PlanLink>(query, objectID);
        }

        /// <summary>
        /// Joins PlanLink to Record, Record to WorkflowVersion, and WorkflowVersion to Workflow,
        /// and returns the ID of the workflow that owns the link's record.
        /// </summary>
        public int WorkflowIDFromPlanLink(int planLinkID)
        {
            return _dataContext.UserDatabaseConnection.ExecuteScalar<int>(
                            @" SELECT Workflow.ID
                                    FROM PlanLink
                                    JOIN Record ON Record.ID = PlanLink.RecordID
                                    JOIN WorkflowVersion ON WorkflowVersion.ID = Record.WorkflowVersionID
                                    JOIN Workflow ON Workflow.ID = WorkflowVersion.WorkflowID
                                    WHERE PlanLink.ID = ?
                                    ",
                            planLinkID);
        }

        /// <summary>
        /// SingleOrDefault yields null when no row has this ID and throws if more than one does.
        /// </summary>
        public PlanLink GetPlanLink(int planLinkID)
        {
            return _dataContext
                    .UserDatabaseConnection
                    .Query<PlanLink>("SELECT PlanLink.* FROM PlanLink WHERE PlanLink.ID = ?", planLinkID)
                    .SingleOrDefault();
        }
    }
}
