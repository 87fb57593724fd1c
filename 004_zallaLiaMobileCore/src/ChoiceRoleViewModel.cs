/*
 * Plain view model pairing a choice ID with a role, held both as its ID and as the object.
 */
using zallaLia.Mobile.Core.Data.Roles;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core
{
    public class ChoiceRoleViewModel : ViewModel
    {
        public int ChoiceID { get; set; }

        public int RoleID { get; set; }

        public Role Role { get; set; }
    }
}
