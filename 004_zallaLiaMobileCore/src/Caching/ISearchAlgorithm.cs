/*
 * Returns matches for a search string from candidate strings; numberToReturn defaults to 3.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Caching
{
    public interface ISearchAlgorithm
    {
        List<string> Search(string searchString, IEnumerable<string> searchDataToSearch, ushort numberToReturn = 3);
    }
}
