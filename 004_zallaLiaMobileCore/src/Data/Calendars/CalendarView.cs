/*
 * Maps a named calendar view belonging to one project as a SQLite row, with the project reached
 * through LazyLoader.Getter from the stored ProjectID.
 */
using System;
using SQLite;
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Calendars
{
    public class CalendarView : IRecord, ISyncObject
    {
		[PrimaryKey, AutoIncrement]
        public int ID { get; set; }
		
		public String Name { get; set; }

        [ForeignKey(typeof(Project), RequiresAccessor = false), SyncRoot, Indexed]
        public int ProjectID { get; set; }
        [Ignore]
        public Project Project { get { return LazyLoader.Getter<CalendarView, Project>(this, model => model.ProjectID); } }

        /// <summary>
        /// Marked [Ignore], so it is never read from or written to the table and stays null until
        /// code assigns it.
        /// </summary>
        [Ignore]
        public IEnumerable<CalendarRecordFieldDefinition> FieldDefinitions { get; set; }

		[Indexed]
        public int SyncID { get; set; }

        [Indexed, SQLite.MaxLength(36)]
		public string SyncGuid { get; set; }
    }
}
