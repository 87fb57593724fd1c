/*
 * Represents one selectable option of a choice: it reports taps to its parent ChoiceViewModel and
 * decides whether the current user may open it. Access depends on two optional restriction lists.
 * The first holds record fields whose role-type option values are compared with the user's role
 * IDs; the second holds roles the user can hold. Parent, RecordFieldDefinitions and Roles must be
 * assigned before a tap or a call to CanBeAccessedFor, because both use them.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class ChoiceOptionViewModel : ViewModel
    {
        private readonly ISessionContext _sessionContext;

        public ChoiceOptionViewModel()
        {
            _sessionContext = Mvx.Resolve<ISessionContext>();
        }

        public string Title { get; set; }
        public int TargetNodeSyncID { get; set; }
        public int ChoiceID { get; set; }
        public ChoiceViewModel Parent { get; set; }

        public System.Collections.Generic.IEnumerable<ChoiceFieldDefinitionViewModel> RecordFieldDefinitions { get; set; }
        public System.Collections.Generic.IEnumerable<ChoiceRoleViewModel> Roles { get; set; }

        public ICommand ItemTappedCommand
        {
            get
            {
                return
                    new MvxCommand(
                        () =>
                        {
                            Parent.ItemChosen(this);
                        });
            }
        }

        /// <summary>
        /// With no restrictions, access is granted. Otherwise the result depends on which lists are
        /// non-empty and on the two flags. For example, if Roles holds role 5 and the user's roles
        /// are {2, 5}, conditionMet is set, so an option with only roles returns true.
        /// </summary>
        public bool CanBeAccessedFor()
        {
            if (!RecordFieldDefinitions.Any() && !Roles.Any())
            {
                return true;
            }

            var conditionMet = false;
            var conditionFailed = false;

            // The current user is reloaded before its role IDs are collected.
            _sessionContext.LoadCurrentUser();
            var roleIds = _sessionContext.CurrentUser.Roles.Select(projectUserRole => projectUserRole.RoleID).ToArray();

            foreach (var choiceFieldDefinitionViewModel in RecordFieldDefinitions)
            {
                var field = Parent.WorkflowContext.Record.TryGetFieldForDefinition(choiceFieldDefinitionViewModel.RecordFieldDefinitionID);

                // Only option fields whose option group is of the Role type count here; any other
                // field leaves both flags unchanged.
                if (field.FieldDefinition.Type == Data.Records.FieldType.Option && field.FieldDefinition.OptionGroup.OptionGroupType.ID == Data.Records.OptionGroupType.Role.ID)
                {
                    // conditionFailed is set when such a field has no values, and also when any
                    // value's role is one of the user's; values that name only other roles set
                    // nothing.
                    if (!field.OptionValues.Any())
                    {
                        conditionFailed = true;
                    }

                    if (field.OptionValues.Any(value => roleIds.Contains(value.OptionGroupValue.Role.ID)))
                    {
                        conditionFailed = true;
                    }
                }
            }

            foreach (var choiceRoleViewModel in Roles)
            {
                if (roleIds.Contains(choiceRoleViewModel.Role.ID))
                {
                    conditionMet = true;
                }
            }

            // When both lists are non-empty, either flag grants access.
            if (RecordFieldDefinitions.Any() && Roles.Any())
            {
                if (conditionFailed || conditionMet)
                {
                    return true;
                }

                return false;
            }
            if (RecordFieldDefinitions.Any() && !Roles.Any())
            {
                if (conditionFailed)
                {
                    return true;
                }

                return false;
            }
            if (!RecordFieldDefinitions.Any() && Roles.Any())
            {
                if (conditionMet)
                {
                    return true;
                }

                return false;
            }

            return false;
        }
    }
}
