/*
 * Defines the three option group kinds, String, User and Role. Each kind carries delegates that
 * tell callers how to read a display title and an identifier from a stored OptionGroupValue, how
 * to resolve a title from a group plus an ID, and, for User and Role, how to list every selectable
 * choice. Each static property builds a new instance on every access, and equality is not
 * overridden, so compare kinds by ID or through the int cast rather than by reference. The
 * explicit conversions map a kind to its ID and back through the OptionGroupTypes sequence. String
 * lookups search the group's own values, while User and Role look in the group's project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class OptionGroupType
    {
        public int ID { get; private set; }
        public string Name { get; private set; }
        public bool CanBeDynamic { get; private set; }
        public bool CanBeBulkImported { get; private set; }

        /// <summary>
        /// Turns a stored value into display text. The User and Role variants return null when the
        /// value has no linked user or role.
        /// </summary>
        internal Func<OptionGroupValue, string> TitleSelector { get; private set; }
        /// <summary>
        /// Returns the key a value stands for: the value's own SyncID for String, or the linked
        /// user's UserSyncID or role's SyncID. User and Role return 0 when the link is missing.
        /// </summary>
        public Func<OptionGroupValue, int> IDSelector { get; private set; }

        /// <summary>
        /// Resolves a title from a group and an ID of the kind IDSelector produces, returning null
        /// when nothing matches.
        /// </summary>
        internal Func<OptionGroup, int, string> TitleForField { get; private set; }

        /// <summary>
        /// Only User and Role assign this, so it is null for String and callers must check it
        /// before invoking it.
        /// </summary>
        public Func<OptionGroup, IEnumerable<OptionGroupValueViewModel>> GetViewModels { get; private set; }

        public static OptionGroupType String
        {
            get
            {
                return new OptionGroupType
                {
                    ID = 1,
                    Name = "String",
                    CanBeDynamic = false,
                    TitleSelector = value => value.StringValue,
                    IDSelector = value => value.SyncID,
                    TitleForField = (group, id) =>
                        {
                            // This matches on SyncID, the same key String's IDSelector returns, so
                            // an ID read from a value resolves back to that value's text.
                            var select = group.Values.FirstOrDefault(value => value.SyncID == id);
                            return select == null ? null : select.StringValue;
                        },
                    CanBeBulkImported = true
                };
            }
        }
        public static OptionGroupType User
        {
            get
            {
                return new OptionGroupType
                {
                    ID = 2,
                    Name = "User",
                    CanBeDynamic = true,
                    TitleSelector = value => value.ProjectUser == null ? null : string.Format("{0} {1}", value.ProjectUser.FirstName, value.ProjectUser.LastName),
                    IDSelector = value => value.ProjectUser == null ? 0 : value.ProjectUser.UserSyncID,
                    GetViewModels = GetUserViewModels,
                    TitleForField = (group, id) =>
                        {
                            // Searches the project's users rather than the group's stored values,
                            // so any user of the project resolves, even one with no
                            // OptionGroupValue in this group.
                            var select = group.Project.ProjectUsers.FirstOrDefault(projectUser => projectUser.UserSyncID == id);
                            return select == null ? null : string.Format("{0} {1}", select.FirstName, select.LastName);
                        },
                    CanBeBulkImported = false
                };
            }
        }
        public static OptionGroupType Role
        {
            get
            {
                return new OptionGroupType
                {
                    ID = 3,
                    Name = "Role",
                    CanBeDynamic = true,
                    TitleSelector = value => value.Role == null ? null : value.Role.Name,
                    IDSelector = value => value.Role == null ? 0 : value.Role.SyncID,
                    CanBeBulkImported = false,
                    GetViewModels = GetRoleViewModels,
                    TitleForField = (group, id) =>
                        {
                            // Like User, this resolves against every role in the project, not just
                            // the roles stored as values of this group.
                            var select = group.Project.Roles.FirstOrDefault(value => value.SyncID == id);
                            return select == null ? null : select.Name;
                        },
                };
            }
        }
        /// <summary>
        /// A lazy iterator that yields String, User and Role in that order, creating new instances
        /// each time it is enumerated.
        /// </summary>
        public static IEnumerable<OptionGroupType> OptionGroupTypes
        {
            get
            {
                yield return String;
                yield return User;
                yield return Role;
            }
        }

        /// <summary>
        /// Yields one choice per project user, keyed by UserSyncID. It stamps each choice with the
        /// group's ID so equal users in different groups stay distinct. The Select is deferred, so
        /// it reads the project's current users only when enumerated.
        /// </summary>
        private static IEnumerable<OptionGroupValueViewModel> GetUserViewModels(OptionGroup optionGroup)
        {
            return optionGroup.Project.ProjectUsers.Select(projectUser => new OptionGroupValueViewModel
            {
                ObjectID = projectUser.UserSyncID,
                Description = string.Format("{0} {1}", projectUser.FirstName, projectUser.LastName),
                OptionGroupID = optionGroup.ID
            });
        }

        /// <summary>
        /// Yields one choice per project role, keyed by the role's SyncID and stamped with the
        /// group's ID. Like the user list, it is deferred until enumerated.
        /// </summary>
        private static IEnumerable<OptionGroupValueViewModel> GetRoleViewModels(OptionGroup optionGroup)
        {
            return optionGroup.Project.Roles.Select(role => new OptionGroupValueViewModel
            {
                ObjectID = role.SyncID,
                Description = role.Name,
                OptionGroupID = optionGroup.ID
            });
        }

        /// <summary>
        /// The private constructor limits instances to the three factory properties above.
        /// </summary>
        private OptionGroupType()
        {
        }

        public static explicit operator int(OptionGroupType type)
        {
            return type.ID;
        }

        /// <summary>
        /// Builds every kind and takes the first whose ID matches. For example, (OptionGroupType)2
        /// gives a new User instance, while an unknown ID such as 4 makes First throw
        /// InvalidOperationException.
        /// </summary>
        public static explicit operator OptionGroupType(int typeId)
        {
            return OptionGroupTypes.First(type => type.ID == typeId);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
