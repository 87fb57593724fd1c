/*
 * Suggests stored values for one record field. The field's search entries are ordered by Count,
 * highest first, and reduced to their text values. Entries with no text are dropped. The ordered
 * list, the typed text and countToReturn then go to the search algorithm, which produces the
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Caching
{
    /// <summary>
    /// Suggests earlier values of a text field from the field search store, most used first.
    /// </summary>
    internal class FieldSearchService : IFieldSearchService
    {
        private readonly IFieldsSearchStore _searchStore;
        private readonly ISearchAlgorithm _searchAlgorithm;

        public FieldSearchService(IFieldsSearchStore searchStore, ISearchAlgorithm searchAlgorithm)
        {
            _searchStore = searchStore;
            _searchAlgorithm = searchAlgorithm;
        }

        public List<string> Search(int recordFieldDefinitionId, string searchString, ushort countToReturn = 3)
        {
            // The null filter runs after Select, so entries whose StringState is null never reach
            // the algorithm, and the most-used order is kept for the rest.
            var values = _searchStore.GetFieldSearchDataForDefinition(recordFieldDefinitionId)
                .OrderByDescending(data => data.Count)
                .Select(data => data.StringState)
                .Where(value => value != null)
                .ToList();
            return _searchAlgorithm.Search(searchString, values, countToReturn);
        }
    }
}
