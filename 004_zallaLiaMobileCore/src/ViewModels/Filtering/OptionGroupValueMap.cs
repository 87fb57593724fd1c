/*
 * Pairs a selected option value with its option group and the field and record definition it
 * applies to, so a filter holds one entry per value and definition. Maps come either from
 * FilterableField.GetSelectedValues or, for dashboard widgets, from the widget field's dynamic
 * user or role values. All four backing fields are readonly, so a map cannot change after
 * construction.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Dashboards;

namespace zallaLia.Mobile.Core.ViewModels.Filtering
{
    /// <summary>
    /// Link between an option group value and the option group it is for
    /// </summary>
    public struct OptionGroupValueMap
    {
        private readonly OptionGroupValueViewModel _value;
        private readonly FilterOptionGroup _optionGroup;
        private readonly int _fieldDefinitionID;
        private readonly int _recordDefinitionID;

        public OptionGroupValueMap(OptionGroupValueViewModel value, FilterOptionGroup optionGroup, int fieldDefinitionID, int recordDefinitionID)
        {
            _value = value;
            _optionGroup = optionGroup;
            _fieldDefinitionID = fieldDefinitionID;
            _recordDefinitionID = recordDefinitionID;
        }

        /// <summary>
        /// The result is a lazy Select, so the dynamic values are read when enumerated, not when
        /// called. Each map gets a fresh value and group with only IDs, name and type set, leaving
        /// Description and Selected at their defaults.
        /// </summary>
        public static IEnumerable<OptionGroupValueMap> FromDynamicMobileDashboardWidgetField(MobileDashboardWidgetField field)
        {
            // Every option group type other than User takes the role branch.
            if (field.OptionGroup.OptionGroupTypeID == OptionGroupType.User.ID)
            {
                // For users the object ID is the project user's UserSyncID; for roles, below, it
                // is the role's SyncID.
                return field.DynamicUserValues
                    .Select(user =>
                        new OptionGroupValueMap(new OptionGroupValueViewModel
                        {
                            ObjectID = user.ProjectUser.UserSyncID,
                            OptionGroupID = field.OptionGroupID
                        },
                        new FilterOptionGroup
                        {
                            OptionGroupID = field.OptionGroupID,
                            OptionGroupName = field.OptionGroup.Name,
                            OptionGroupType = field.OptionGroup.OptionGroupType,
                        },
                    field.RecordFieldDefinitionID,
                    field.RecordFieldDefinition.RecordDefinitionID));
            }
            else
            {
                return field.DynamicRoleValues
                    .Select(role =>
                        new OptionGroupValueMap(new OptionGroupValueViewModel
                        {
                            ObjectID = role.Role.SyncID,
                            OptionGroupID = field.OptionGroupID
                        },
                        new FilterOptionGroup
                        {
                            OptionGroupID = field.OptionGroupID,
                            OptionGroupName = field.OptionGroup.Name,
                            OptionGroupType = field.OptionGroup.OptionGroupType,
                        },
                        field.RecordFieldDefinitionID,
                        field.RecordFieldDefinition.RecordDefinitionID));
            }
        }

        /// <summary>
        /// The ID of the field definition the option group is used for
        /// </summary>
        public int FieldDefinitionID => _fieldDefinitionID;

        /// <summary>
        /// A value selected for a field in a group
        /// </summary>
        public OptionGroupValueViewModel Value => _value;

        /// <summary>
        /// The group and its associated details
        /// </summary>
        public FilterOptionGroup OptionGroup => _optionGroup;

        /// <summary>
        /// ID of the record definition owning the field, which FilterViewModel compares with the
        /// selected definitions.
        /// </summary>
        public int RecordDefinitionID => _recordDefinitionID;
    }
}
