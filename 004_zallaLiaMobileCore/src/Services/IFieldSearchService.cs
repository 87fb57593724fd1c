/*
 * Returns strings matching a search within one record field definition; countToReturn is a ushort
 * that defaults to 3.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Services
{
    public interface IFieldSearchService
    {
        List<string> Search(int recordFieldDefinitionId, string searchString, ushort countToReturn = 3);
    }
}
