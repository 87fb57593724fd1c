/*
 * Defines one synced, stored option within an option group. Depending on the group's kind, it
 * holds text in StringValue, a user reference in UserID, or a role reference in RoleID, and lazy
 * getters resolve those references on access.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Roles;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Tasks;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using Newtonsoft.Json.Linq;
using SQLite;
using MoreLinq;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class OptionGroupValue : IRecord, ISyncObject, IComplexObjectChild
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        [Indexed, ForeignKey(typeof(OptionGroup)), SyncForeignKey(typeof(OptionGroup))]
        public int OptionGroupID { get; set; }
        [Ignore, ClientSideOnly]
        public Local.ProjectUser ProjectUser { get { return LazyLoader.PropertyGetter<Local.ProjectUser>("UserSyncID", UserID); } }
        [Ignore, ClientSideOnly]
        public Roles.Role Role { get { return LazyLoader.Getter<OptionGroupValue, Roles.Role>(this, model => model.RoleID); } }

        public string StringValue { get; set; }

        [IgnoreIndexConvention, ClientSideOnly]
        public int? UserID { get; set; }
        [IgnoreIndexConvention, ClientSideOnly]
        public int? RoleID { get; set; }
        [Indexed, MaxLength(SyncObjectConsts.RECORD_GUID_LENGTH)]
        public string SyncGuid { get; set; }
        /// <summary>
        /// For String groups, this is the key that IDSelector returns and TitleForField matches.
        /// </summary>
        [Indexed]
        public int SyncID { get; set; }
		
		[Ignore]
        public OptionGroup OptionGroup { get { return LazyLoader.Getter<OptionGroupValue, OptionGroup>(this, model => model.OptionGroupID); } }

        public Colour Colour { get; set; }
		
		[Ignore]
        public IEnumerable<MilestoneTaskCompletionIndicator> MilestoneTaskCompletionIndicators { get; set; }

        [IgnoreIndexConvention]
        public int? RedirectOptionGroupValueID { get; set; }
        [Ignore]
        public OptionGroupValue RedirectOptionGroupValue { get { return LazyLoader.Getter<OptionGroupValue, OptionGroupValue>(this, model => model.RedirectOptionGroupValueID); } }
    }
}
