/*
 * Stores, as a local SQLite row, one RecordFieldDefinition's settings within a
 * ProgressScheduleView, linked by their integer IDs, with display flags, sort flags and a
 * SortOrder. RecordFieldDefinition and ProgressScheduleView are ignored properties that LazyLoader
 * resolves from those IDs. ProgressScheduleViews is an ignored collection that this row does not
 * store.
 */
using System.Collections.Generic;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.ProgressScheduleViews
{
    [IgnoreServerProperty("Width")]
    [IgnoreServerProperty("DoNotWrapText")]
    [IgnoreServerProperty("InfoColor")]
    [NeverDeletedRemotely]
    public class ProgressScheduleRecordFieldDefinition : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public bool OrderByDesc { get; set; }

        private bool _isHidden;
        /// <summary>
        /// Reports hidden only when the row is also a sort field. With _isHidden true and
        /// IsSortField false it returns false, so setting IsHidden to true reads back as false.
        /// Because sqlite-net reads columns through getters, the same combined value is what gets
        /// saved.
        /// </summary>
        public bool IsHidden 
        {
            get { return _isHidden && IsSortField; }
            set { _isHidden = value; }
        }

        public bool IsVisibleOnMobile { get; set; }

        public bool IsVisibleInUpdateMode { get; set; }

        public bool IsHyperlink { get; set; }

        public bool IsFrozen { get; set; }

        public bool IsSortField { get; set; }

        public int SortOrder { get; set; }

        [Indexed, ForeignKey(typeof(RecordFieldDefinition)), SyncForeignKey(typeof(RecordFieldDefinition))]
        public int RecordFieldDefinitionID { get; set; }

        [Ignore]
        public RecordFieldDefinition RecordFieldDefinition 
        {
            // The ID is cast to int? to fit LazyLoader's key selector. The ProgressScheduleView
            // getter below works the same way.
            get { return LazyLoader.Getter<ProgressScheduleRecordFieldDefinition, RecordFieldDefinition>(this, psrfd => (int?)psrfd.RecordFieldDefinitionID); }
        }

        [Indexed, ForeignKey(typeof(ProgressScheduleView)), SyncForeignKey(typeof(ProgressScheduleView))]
        public int ProgressScheduleViewID { get; set; }

        [Ignore]
        public ProgressScheduleView ProgressScheduleView 
        {
            get { return LazyLoader.Getter<ProgressScheduleRecordFieldDefinition, ProgressScheduleView>(this, psrfd => (int?)psrfd.ProgressScheduleViewID); }
        }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
        [Indexed]
        public int SyncID { get; set; }

        [Ignore]
        public IEnumerable<ProgressScheduleView> ProgressScheduleViews { get; set; }
    }
}
