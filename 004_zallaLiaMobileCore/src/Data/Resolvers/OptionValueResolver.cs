/*
 * Turns a stored option value on a record field into an OptionGroupValue, chosen by the type of
 * the field's option group. Role and User groups query the user database, resolved from the
 * MvvmCross container, by the value's ObjectID and build a fresh value with its display text;
 * String groups load the stored one by key; any other type yields null.
 */
using System;
using zallaLia.Mobile.Core.Data.Connections;
using zallaLia.Mobile.Core.Data.Records;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data.Roles;
using SQLite;
using System.Linq;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.Resolvers
{
    public class OptionValueResolver : IOptionValueResolver
    {
        public OptionGroupValue GetValue(RecordFieldOptionValue value)
        {
            // value, its Field, FieldDefinition and OptionGroup are all dereferenced here, so none
            // of them may be null.
            if (value.Field.FieldDefinition.OptionGroup.OptionGroupTypeID == OptionGroupType.Role.ID)
            {
                // Single throws unless exactly one row matches; for example ObjectID 42 must match
                // one Role with SyncID 42, and that row's local ID becomes RoleID.
                Role role = Mvx.Resolve<IUserDatabaseManager>().Connection.Query<Role>("SELECT Role.* FROM Role WHERE Role.SyncID = ?", value.ObjectID).Single();

                OptionGroupValue optionValue = new OptionGroupValue { RoleID = role.ID, OptionGroupID = value.Field.FieldDefinition.OptionGroup.ID };
                optionValue.StringValue = OptionGroupType.Role.TitleSelector(optionValue);

                return optionValue;
            }
            else if (value.Field.FieldDefinition.OptionGroup.OptionGroupTypeID == OptionGroupType.User.ID)
            {
                Role role = Mvx.Resolve<IUserDatabaseManager>().Connection.Query<Role>("SELECT ProjectUser.* FROM ProjectUser WHERE ProjectUser.UserSyncID = ?", value.ObjectID).Single();

                OptionGroupValue optionValue = new OptionGroupValue { UserID = role.ID, OptionGroupID = value.Field.FieldDefinition.OptionGroup.ID };
                optionValue.StringValue = OptionGroupType.User.TitleSelector(optionValue);

                return optionValue;
            }
            else if (value.Field.FieldDefinition.OptionGroup.OptionGroupTypeID == OptionGroupType.String.ID)
            {
                return LazyLoader.Getter<RecordFieldOptionValue, OptionGroupValue>(value, model => model.OptionGroupValueID);
            }

            return null;
        }
    }
}
