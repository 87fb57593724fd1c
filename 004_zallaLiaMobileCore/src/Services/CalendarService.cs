/*
 * Builds calendar data from the user database. The calendar list is the current project's
 * CalendarView rows, sorted by name, each wrapped in an item view model that keeps this service
 * and the record service. A month is built in three steps. First, every non-null date stored in
 * the fields the calendar is bound to is read, and only those in the requested month are kept.
 * Next, the dated records are loaded through the record service. Finally, they are spread over one
 * entry per day.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Calendars;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Calendars;

namespace zallaLia.Mobile.Core.Services
{
    /// <summary>
    /// Calendars are the project's calendar views; a record appears on the day given by any of the
    /// date fields its calendar names. Only records the user may see in the record cache are shown.
    /// </summary>
    internal class CalendarService : ICalendarService
    {
        private readonly IDataContext _dataContext;
        private readonly ISessionContext _session;
        private readonly IRecordService _recordService;

        public CalendarService(IDataContext dataContext, ISessionContext session, IRecordService recordService)
        {
            _dataContext = dataContext;
            _session = session;
            _recordService = recordService;
        }

        public List<CalendarItemViewModel> GetCalendarsForCurrentProject()
        {
            return _dataContext.UserDatabaseConnection
                .Query<CalendarView>("SELECT * FROM CalendarView WHERE ProjectID = ? ORDER BY Name", _session.CurrentProject.ID)
                .Select(calendar => new CalendarItemViewModel(this, _recordService) { ID = calendar.ID, Name = calendar.Name })
                .ToList();
        }

        /// <summary>
        /// One day entry for every day of the month, each with the records dated on it.
        /// </summary>
        public CalendarMonthViewModel GetMonthForCalendar(int calendarViewID, DateTime month)
        {
            // Any day or time within the month is reduced to the first of that month. The filter,
            // the day range and the returned Date all use it.
            var firstDay = new DateTime(month.Year, month.Month, 1);
            // The month filter runs in memory after the query, so every dated field of the
            // calendar is read whatever month is asked for.
            var dates = _dataContext.UserDatabaseConnection.Query<RecordDate>(@"
                SELECT RecordField.RecordID AS RecordID, RecordField.DateState AS DateState
                FROM RecordField
                JOIN CalendarRecordFieldDefinition ON CalendarRecordFieldDefinition.RecordFieldDefinitionID = RecordField.RecordFieldDefinitionID
                WHERE CalendarRecordFieldDefinition.CalendarViewID = ? AND RecordField.DateState IS NOT NULL", calendarViewID)
                .Where(date => date.DateState.Value.Year == firstDay.Year && date.DateState.Value.Month == firstDay.Month)
                .ToList();

            // A record can match several dates; Distinct loads it once. With no dates, the record
            // service is not called and an empty dictionary is used.
            var recordIDs = dates.Select(date => date.RecordID).Distinct().ToList();
            // Records are keyed by ObjectID. Any dated record the service does not return is
            // absent here and dropped from the days later.
            var records = recordIDs.Any()
                ? _recordService.GetSimpleRecordViewModels(new RecordSearchOptions { IDs = recordIDs }).ToDictionary(record => record.ObjectID)
                : new Dictionary<int, RecordViewModel>();

            // DaysInMonth gives the count, so a 30-day month yields offsets 0 to 29. A record
            // appears on each day it is dated, but only once per day because of Distinct.
            var days = Enumerable.Range(0, DateTime.DaysInMonth(firstDay.Year, firstDay.Month))
                .Select(offset => firstDay.AddDays(offset))
                .Select(day => new CalendarDayViewModel
                {
                    Date = day,
                    Records = new ObservableCollection<RecordViewModel>(dates
                        .Where(date => date.DateState.Value.Date == day && records.ContainsKey(date.RecordID))
                        .Select(date => records[date.RecordID])
                        .Distinct())
                });

            return new CalendarMonthViewModel { Date = firstDay, Days = new ObservableCollection<CalendarDayViewModel>(days) };
        }

        /// <summary>
        /// Row shape for the month query; sqlite-net fills these properties from the column aliases
        /// RecordID and DateState.
        /// </summary>
        private class RecordDate
        {
            public int RecordID { get; set; }
            public DateTime? DateState { get; set; }
        }
    }
}
