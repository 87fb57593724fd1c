/*
 * Caches option group value view models: RebuildCache takes the option groups to cache, and a
 * lookup returns the view model list for one group.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Services
{
    public interface IOptionGroupViewModelCacheService
    {
        void RebuildCache(IEnumerable<OptionGroup> optionGroups);

        List<OptionGroupValueViewModel> GetOptionGroupValueViewModels(OptionGroup optionGroup);
    }
}
