/*
 * Declares role-based filtering of option group values. Given a user, a record definition, an
 * option group and the original values, it returns the values that user may write, with
 * includeSelected defaulting to true. Cached role data can be filled per user.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.ViewModels
{
    public interface IRoleWriteableService
    {
        List<OptionGroupValueViewModel> GetWriteableOptionGroupValueViewModelsForUser(int currentUserId, int recordDefintionId, 
                                                   OptionGroup optionGroup, 
                                                   List<OptionGroupValueViewModel> origionalValues,
                                                   bool includeSelected = true);

        void FillCurrentUserCachedRoleData(int currentUserID);
    }
}
