/*
 * Copies the ID, name and type of an option group so filter fields and value maps carry them
 * without holding the OptionGroup itself; FromOptionGroup builds one, or callers fill the
 * properties directly.
 */
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.ViewModels.Filtering
{
    public class FilterOptionGroup
    {
        public static FilterOptionGroup FromOptionGroup(OptionGroup optionGroup)
        {
            return new FilterOptionGroup
            {
                OptionGroupID = optionGroup.ID,
                OptionGroupName = optionGroup.Name,
                OptionGroupType = optionGroup.OptionGroupType
            };
        }


        public int OptionGroupID { get; set; }

        public string OptionGroupName { get; set; }

        public OptionGroupType OptionGroupType { get; set; }
    }
}
