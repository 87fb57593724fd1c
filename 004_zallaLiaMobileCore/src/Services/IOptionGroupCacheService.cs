/*
 * Caches option groups: RebuildCache refreshes the cache, and lookups return one group by ID or
 * all of them.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Services
{
    public interface IOptionGroupCacheService
    {
        void RebuildCache();

        OptionGroup GetOptionGroup(int optionGroupId);

        List<OptionGroup> GetAll();
    }
}
