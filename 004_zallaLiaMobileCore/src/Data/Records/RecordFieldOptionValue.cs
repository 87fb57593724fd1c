/*
 * Stores one chosen option of a RecordField as a SQLite row, with a nullable OptionGroupValueID
 * and a client-side ObjectID. Unlike the lazily loaded Field property, OptionGroupValue and
 * StringRepresentation resolve MvvmCross services through Mvx.Resolve on every read, so those
 * services must be registered before either is read.
 */
using SQLite;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Resolvers;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Data.Records
{
    [IgnoreServerProperty("FieldID")]
    [IgnoreServerProperty("UserID")]
    [IgnoreServerProperty("RoleID")]
    public class RecordFieldOptionValue : IRecord, IOptionGroupValueStore, ISyncObject, IComplexObjectChild
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Ignore]
        public RecordField Field
        {
            get { return LazyLoader.Getter<RecordFieldOptionValue, RecordField>(this, model => (int?)model.RecordFieldID); }
        }

        [Indexed, ForeignKey(typeof(RecordField)), SyncForeignKey(typeof(RecordField))]
        public int RecordFieldID { get; set; }

        [Indexed, SyncForeignKey(typeof(OptionGroupValue))]
        public int? OptionGroupValueID { get; set; }

        [Ignore]
        public OptionGroupValue OptionGroupValue
        {
            // Hands this whole object to IOptionValueResolver rather than an ID, since
            // OptionGroupValueID may be null.
            get { return Mvx.Resolve<IOptionValueResolver>().GetValue(this); }
        }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [IgnoreIndexConvention, ClientSideOnly]
        public int ObjectID { get; set; }

        [Ignore]
        public string StringRepresentation
        {
            get
            {
                // Finds the option group for this value, then calls that group type's
                // TitleForField delegate with the group and ObjectID to build the text. A null
                // group or delegate throws here.
                var optionGroup = Mvx.Resolve<IOptionGroupService>().OptionGroupFromRecordFieldOptionValue(this);
                return optionGroup.OptionGroupType.TitleForField.Invoke(optionGroup, ObjectID);
            }
        }
        [Indexed]
        public int SyncID { get; set; }
        /// <summary>
        /// Returns ObjectID, the same number StringRepresentation passes to TitleForField.
        /// </summary>
        public int GetOptionID() { return this.ObjectID; }

        [Ignore, ComplexSyncForeignKey(typeof(OptionGroupValue))]
        public string OptionGroupValueSyncGuid { get; set; }
    }
}
