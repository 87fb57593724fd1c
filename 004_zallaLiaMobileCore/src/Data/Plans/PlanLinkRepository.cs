/*
 * Adds to the generic SQLite repository the deletion of PlanLink rows by ID on the user database
 * connection, for a single link or a batch. A null link or a null list does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Repositories;

namespace zallaLia.Mobile.Core.Data.Plans
{
    internal class PlanLinkRepository : SqliteRepository<PlanLink>, IPlanLinkRepository
    {
        private readonly IDataContext _context;

        public PlanLinkRepository(IDataContext context) : base(context)
        {
            _context = context;
        }

        public void DeletePlaceholder(PlanLink link)
        {
            if (link == null) return;

            _context.UserDatabaseConnection.Execute("DELETE FROM PlanLink WHERE ID = ?;", link.ID);
        }

        /// <summary>
        /// One ? placeholder is built per id and the ids are bound as boxed arguments, so {4, 9}
        /// runs DELETE FROM PlanLink WHERE ID IN (?, ?); with 4 and 9. The ids are copied to an
        /// array first, so a lazy sequence is enumerated only once, and an empty sequence returns
        /// before any SQL runs.
        /// </summary>
        public void DeletePlaceholders(IEnumerable<int> ids)
        {
            if (ids == null) return;
            var collection = ids as int[] ?? ids.ToArray();
            if (!collection.Any()) return;

            var list = ids as IList<int> ?? collection.ToList();
            const string sqlFormatting = "DELETE FROM PlanLink WHERE ID IN ({0});";
            var sql = String.Format(sqlFormatting, string.Join(", ", collection.Select(id => "?")));

            _context.UserDatabaseConnection.Execute(sql, list.OfType<object>().ToArray());
        }
    }
}
