/*
 * Stores a link row tying a calendar view to a record field definition in SQLite, with an indexed
 * integer key for each side plus sync identifiers. The two [Ignore] properties are not columns;
 * each passes its key selector to LazyLoader.Getter and returns the related object.
 */
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Calendars
{
    public class CalendarRecordFieldDefinition : IRecord, ISyncObject
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, ForeignKey(typeof(CalendarView)), SyncForeignKey(typeof(CalendarView))]
        public int CalendarViewID { get; set; }
        [Ignore]
        public CalendarView CalendarView { get { return LazyLoader.Getter<CalendarRecordFieldDefinition, CalendarView>(this, model => model.CalendarViewID); } }

        [Indexed, ForeignKey(typeof(RecordFieldDefinition), RequiresAccessor = false), SyncForeignKey(typeof(RecordFieldDefinition))]
        public int RecordFieldDefinitionID { get; set; }
        [Ignore]
        public RecordFieldDefinition RecordFieldDefinition { get { return LazyLoader.Getter<CalendarRecordFieldDefinition, RecordFieldDefinition>(this, model => model.RecordFieldDefinitionID); } }

		[Indexed]
        public int SyncID { get; set; }

        /// <summary>
        /// 36 characters fits a GUID written in its hyphenated text form.
        /// </summary>
        [Indexed, SQLite.MaxLength(36)]
		public string SyncGuid { get; set; } 
    }
}
