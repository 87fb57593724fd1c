/*
 * Returns at most numberToReturn entries, in input order, whose lower-cased text contains the
 * lower-cased search string; a null or empty search string gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Caching
{
    public class BasicSearchAlgorithm : ISearchAlgorithm
    {
        public List<string> Search(string searchString, IEnumerable<string> searchDataToSearch, ushort numberToReturn = 3)
        {
            if (string.IsNullOrEmpty(searchString))
                return new List<string>();

            var searchResults = new List<string>();
            foreach (var stringState in searchDataToSearch)
            {
                // The cap is checked before each entry is tested, so a numberToReturn of 0 always
                // gives an empty list.
                if (searchResults.Count == numberToReturn)
                    break;

                if (stringState.ToLower().Contains(searchString.ToLower()))
                    searchResults.Add(stringState);
            }
            return searchResults;
        }
    }
}
