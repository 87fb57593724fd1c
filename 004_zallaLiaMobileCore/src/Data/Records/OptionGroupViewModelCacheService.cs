/*
 * Builds and caches, per option group ID, the sorted list of value view models shown for that
 * group. RebuildCache replaces the whole cache at once, while GetOptionGroupValueViewModels fills
 * it lazily for groups it has not seen. Both rely on GenerateViewModels. A dynamic group whose
 * type allows it asks the group type for its view models; any other group projects its stored
 * Values. Either list is sorted ordinally by Description.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Data.Records
{
	public class OptionGroupViewModelCacheService : IOptionGroupViewModelCacheService
	{
		private Dictionary<int, List<OptionGroupValueViewModel>> _optionGroupValueViewModels = new Dictionary<int, List<OptionGroupValueViewModel>>();

		public void RebuildCache(IEnumerable<OptionGroup> optionGroups)
		{
			// A fresh dictionary is assigned rather than cleared, so entries from earlier groups
			// do not survive a rebuild. Dictionary.Add throws if two groups share an ID.
			_optionGroupValueViewModels = new Dictionary<int, List<OptionGroupValueViewModel>>();
			foreach (var optionGroup in optionGroups)
			{
				_optionGroupValueViewModels.Add(optionGroup.ID, GenerateViewModels(optionGroup));
			}
		}

		public List<OptionGroupValueViewModel> GetOptionGroupValueViewModels(OptionGroup optionGroup)
		{
			if (!_optionGroupValueViewModels.ContainsKey(optionGroup.ID))
			{
				_optionGroupValueViewModels.Add(optionGroup.ID, GenerateViewModels(optionGroup));
			}

			// Callers get the cached list instance itself, so changes they make to it show on
			// later calls for the same group ID.
			return _optionGroupValueViewModels[optionGroup.ID];
		}

		private static List<OptionGroupValueViewModel> GenerateViewModels(OptionGroup optionGroup)
		{
			if (optionGroup.IsDynamic && optionGroup.OptionGroupType.CanBeDynamic)
			{
				var viewModels = optionGroup.OptionGroupType.GetViewModels(optionGroup).ToList();
				// The ordinal comparison is case-sensitive by character code, so "Zeta" sorts
				// before "apple", and a null Description sorts first.
				viewModels.Sort((x, y) => string.CompareOrdinal(x.Description, y.Description));
				return viewModels;
			}

			// The group type's selectors decide which member of each value becomes the ObjectID
			// and which becomes the Description.
			var vms = optionGroup.Values
				.Select(val => new OptionGroupValueViewModel
				{
					ObjectID = optionGroup.OptionGroupType.IDSelector(val),
					Description = optionGroup.OptionGroupType.TitleSelector(val),
					OptionGroupID = optionGroup.ID
				}).ToList();

			vms.Sort((x, y) => string.CompareOrdinal(x.Description, y.Description));
			return vms;
		}
	}
}
