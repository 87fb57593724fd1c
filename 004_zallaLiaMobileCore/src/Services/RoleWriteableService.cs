/*
 * Decides which option values a user may write, in two steps. FillCurrentUserCachedRoleData reads
 * the user's roles from the user database and keeps the results in three fields: the AllRecords
 * flag, the writeable record definitions and WriteAll option groups, and the Write-flagged role
 * values. GetWriteableOptionGroupValueViewModelsForUser filters a field's offered values against
 * those fields. It refills them first whenever it is called for a user other than the one they
 * were read for.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Roles;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core.Services
{
    /// <summary>
    /// Works out from the user's roles which option values the user may write. A system
    /// administrator or a role with AllRecords writes everything; a role's record definition writes
    /// all of that definition's option groups; a WriteAll role option group writes the whole group;
    /// otherwise only the role values marked Write are writeable. Values are matched by the same
    /// sync IDs the record cache uses: the value's SyncID, the user's UserSyncID or the role's SyncID,
    /// after the option group's type.
    /// </summary>
    internal class RoleWriteableService : IRoleWriteableService
    {
        private readonly IDataContext _dataContext;
        /// <summary>
        /// Null until the first fill, so the first call for any user always triggers a fill.
        /// </summary>
        private int? _cachedUserID;
        private CachedRoleData _cachedRoleData = new CachedRoleData();
        private List<WriteableValue> _writeableValues = new List<WriteableValue>();

        public RoleWriteableService(IDataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public void FillCurrentUserCachedRoleData(int currentUserID)
        {
            var connection = _dataContext.UserDatabaseConnection;
            var user = connection.Query<ProjectUser>("SELECT * FROM ProjectUser WHERE ID = ?", currentUserID).FirstOrDefault();
            // GROUP BY Role.ID gives each role once, even when the user is linked to it more than
            // once.
            var roles = connection.Query<Role>(@"
                SELECT Role.*
                FROM ProjectUserRole
                JOIN Role ON Role.ID = ProjectUserRole.RoleID
                WHERE ProjectUserRole.ProjectUserID = ?
                GROUP BY Role.ID", currentUserID);
            // The IDs are boxed to object so the array can serve as the query's parameter list;
            // one "?" is made per role, so three roles give "?, ?, ?".
            var roleIds = roles.Select(role => (object)role.ID).ToArray();
            var rolePlaceholders = string.Join(", ", roleIds.Select(id => "?"));

            // A missing user row only drops the administrator test; the roles' AllRecords flags
            // still count.
            var cachedRoleData = new CachedRoleData
            {
                AllRecords = (user != null && user.IsSystemAdministrator) || roles.Any(role => role.AllRecords)
            };
            // Reset before the queries so that a user with no roles keeps no values from the
            // previous user.
            _writeableValues = new List<WriteableValue>();
            if (roleIds.Any())
            {
                cachedRoleData.WriteableRecordDefinitions = connection.Query<RoleRecordDefinition>(
                    $"SELECT * FROM RoleRecordDefinition WHERE RoleID IN ({rolePlaceholders})", roleIds)
                    .Select(definition => definition.RecordDefinitionID).Distinct().ToList();
                cachedRoleData.WriteableOptionGroups = connection.Query<RoleOptionGroup>(
                    $"SELECT * FROM RoleOptionGroup WHERE WriteAll = 1 AND RoleID IN ({rolePlaceholders})", roleIds)
                    .Select(group => group.OptionGroupID).Distinct().ToList();
                _writeableValues = connection.Query<WriteableValue>($@"
                    SELECT RoleOptionGroup.OptionGroupID, RoleValue.OptionGroupValueID, RoleValue.UserID, RoleValue.RoleID
                    FROM RoleValue
                    JOIN RoleOptionGroup ON RoleOptionGroup.ID = RoleValue.RoleOptionGroupID
                    WHERE RoleValue.Write = 1 AND RoleOptionGroup.RoleID IN ({rolePlaceholders})", roleIds);
            }

            // Both fields are set only after every query has run, so if a query throws, the old
            // user ID stays and the next call fills again.
            _cachedRoleData = cachedRoleData;
            _cachedUserID = currentUserID;
        }

        public List<OptionGroupValueViewModel> GetWriteableOptionGroupValueViewModelsForUser(int currentUserId, int recordDefintionId,
                                                   OptionGroup optionGroup,
                                                   List<OptionGroupValueViewModel> origionalValues,
                                                   bool includeSelected = true)
        {
            if (_cachedUserID != currentUserId)
                FillCurrentUserCachedRoleData(currentUserId);

            // When the whole group is open to the user, a new list with every original value is
            // returned, in its original order.
            if (_cachedRoleData.HasAccessToOptionGroup(recordDefintionId, optionGroup.ID))
                return origionalValues.ToList();

            var valuesOfGroup = _writeableValues.Where(value => value.OptionGroupID == optionGroup.ID);
            IEnumerable<int> writeableIds;
            if (optionGroup.OptionGroupTypeID == (int)OptionGroupType.User)
                writeableIds = valuesOfGroup.Select(value => value.UserID);
            else if (optionGroup.OptionGroupTypeID == (int)OptionGroupType.Role)
                writeableIds = valuesOfGroup.Select(value => value.RoleID);
            else
                writeableIds = valuesOfGroup.Select(value => value.OptionGroupValueID);
            // Zero IDs are dropped, so a row whose chosen column holds 0 never makes a value with
            // ObjectID 0 writeable.
            var writeable = new HashSet<int>(writeableIds.Where(id => id != 0));

            // Selected values are kept even when not writeable. For example, with a User group
            // whose rows give UserIDs 5 and 0, and values 5 and 7 (7 selected), both are returned;
            // with includeSelected false only 5 is.
            return origionalValues.Where(value => writeable.Contains(value.ObjectID) || (includeSelected && value.Selected)).ToList();
        }

        /// <summary>
        /// Each row of the RoleValue query is read into this type, with its properties filled from
        /// the selected column names.
        /// </summary>
        private class WriteableValue
        {
            public int OptionGroupID { get; set; }
            public int OptionGroupValueID { get; set; }
            public int UserID { get; set; }
            public int RoleID { get; set; }
        }
    }
}
