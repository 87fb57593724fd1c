/*
 * Internal contract for deleting one IRecord model or a batch by IDs.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Repositories
{
    internal interface IDeletingRepository<TModel> where TModel : class, IRecord, new()
    {
        void Delete(TModel item);

        void Delete(IEnumerable<int> ids);
    }
}
