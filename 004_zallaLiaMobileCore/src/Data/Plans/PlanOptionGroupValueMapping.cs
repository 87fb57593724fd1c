/*
 * Links one Plan to one OptionGroupValue as a row stored through sqlite-net attributes. The Plan
 * and OptionGroupValue properties are marked [Ignore], so they are not columns; LazyLoader
 * resolves them from the PlanID and OptionGroupValueID keys on each access. Both keys are indexed,
 * which speeds up lookups from either side of the link.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Plans
{
    public class PlanOptionGroupValueMapping : IRecord, ISyncObject, IOptionGroupValueMapping
    {
        [Indexed, ForeignKey(typeof(Plan)), SyncForeignKey(typeof(Plan))]
        public int PlanID { get; set; }
        [Indexed, ForeignKey(typeof(OptionGroupValue), RequiresAccessor = false), SyncForeignKey(typeof(OptionGroupValue))]
        public int OptionGroupValueID { get; set; }

        [Ignore]
        public OptionGroupValue OptionGroupValue => LazyLoader.Getter<PlanOptionGroupValueMapping, OptionGroupValue>(this, mapping => mapping.OptionGroupValueID);
        [Ignore]
        public Plan Plan => LazyLoader.Getter<PlanOptionGroupValueMapping, Plan>(this, model => model.PlanID);

        #region Standard Fields
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// A length of 36 fits the hyphenated text form of a GUID.
        /// </summary>
        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        #endregion
    }
}
