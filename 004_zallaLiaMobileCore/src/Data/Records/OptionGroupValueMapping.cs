/*
 * Stores and syncs a pairing of two option group values as two indexed foreign keys, with a lazy
 * getter for each side.
 */
using SQLite;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class OptionGroupValueMapping : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Both keys point at OptionGroupValue, so each SyncForeignKey carries its own Name
        /// ("OptionGroupValue1" and "OptionGroupValue2") to keep the two sides apart.
        /// </summary>
        [Indexed, ForeignKey(typeof(OptionGroupValue), RequiresAccessor = false), SyncForeignKey(typeof(OptionGroupValue), Name = "OptionGroupValue1")]
        public int OptionGroupValue1ID { get; set; }
        [Ignore]
        public OptionGroupValue OptionGroupValue1 { get { return LazyLoader.Getter<OptionGroupValueMapping, OptionGroupValue>(this, model => model.OptionGroupValue1ID); } }

        [Indexed, ForeignKey(typeof(OptionGroupValue), RequiresAccessor = false), SyncForeignKey(typeof(OptionGroupValue), Name = "OptionGroupValue2")]
        public int OptionGroupValue2ID { get; set; }
        [Ignore]
        public OptionGroupValue OptionGroupValue2 { get { return LazyLoader.Getter<OptionGroupValueMapping, OptionGroupValue>(this, model => model.OptionGroupValue2ID); } }

        [Indexed]
        public int SyncID { get; set; }

        [Indexed, MaxLength(SyncObjectConsts.RECORD_GUID_LENGTH)]
        public string SyncGuid { get; set; }
    }
}
