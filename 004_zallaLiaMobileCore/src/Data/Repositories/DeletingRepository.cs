/*
 * Deletes rows from the user-database table named after TModel, either one record by its ID or a
 * batch of IDs in a single statement.
 */
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Data.Repositories
{
    internal class DeletingRepository<TModel> : IDeletingRepository<TModel> where TModel : class, IRecord, new()
    {
        private readonly IDataContext _context;

        public DeletingRepository(IDataContext context)
        {
            _context = context;
        }

        public void Delete(TModel item)
        {
            // A null item is ignored rather than reported.
            if (item == null)
            {
                return;
            }

            _context.UserDatabaseConnection.Execute(string.Format("DELETE FROM {0} WHERE ID = ?;", typeof(TModel).Name), item.ID);
        }

        /// <summary>
        /// Deletes a collection of records based on their IDs.
        /// </summary>
        /// <param name="ids">The IDs of the records to delete.</param>
        public void Delete(IEnumerable<int> ids)
        {
            var idColl = ids as IList<int>;
            // A collection that is already a list is used as is, so only other sequences are
            // copied.
            if (!(ids is IList<int>))
                idColl = ids.ToList();
            // The IDs are boxed so each one binds to its own ? placeholder, so IDs 3 and 7 give
            // WHERE ID IN (?, ?) with arguments 3 and 7.
            var objIdColl = idColl.OfType<object>().ToArray();

            _context.UserDatabaseConnection.Execute(
                string.Format(
                    "DELETE FROM {0} WHERE ID IN ({1});",
                    typeof(TModel).Name,
                    string.Join(", ", idColl.Select(id => "?"))),
                objIdColl);
        }
    }
}
