/*
 * Serves one calendar's months, days and records to a calendar view, loading each month from
 * ICalendarService the first time it is needed and caching it in Months. Day lookups, record
 * counts and the forward and backward searches for days with records all go through GetDay, so any
 * of them may trigger service calls. The searches scan at most 365 days in one direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Helpers;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.ViewModels.Calendars
{
    public class CalendarItemViewModel : ViewModel
    {
        private readonly ICalendarService _calendarService;
        private readonly IRecordService _recordService;

        public CalendarItemViewModel(ICalendarService calendarService, IRecordService recordService)
        {
            _calendarService = calendarService;
            _recordService = recordService;
            Months = new List<CalendarMonthViewModel>();
        }

        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Cache of loaded months, found by the first day of each month; entries are never removed.
        /// </summary>
        private List<CalendarMonthViewModel> Months { get; set; }

        public CalendarMonthViewModel GetMonthViewModel(DateTime date)
        {
            // Months are matched on the first of the month at midnight, so any day in March finds
            // the March entry. On a miss, the service gets the date as passed in and the result is
            // cached.
            var month = Months.SingleOrDefault(mnth => mnth.Date == new DateTime(date.Year, date.Month, 1));
            if (month == null)
            {
                var newMonth = _calendarService.GetMonthForCalendar(ID, date);
                Months.Add(newMonth);

                return newMonth;
            }

            return month;
        }

        public bool HasRecordsOnDay(DateTime date)
        {
            return GetDay(date).Records.Any();
        }


        /// <summary>
        /// Fetches the month if it is not cached. A time of day in the date is ignored.
        /// </summary>
        public CalendarDayViewModel GetDay(DateTime date)
        {
            var theMonth = new DateTime(date.Year, date.Month, 1);
            if (Months.All(month => month.Date != theMonth))
            {
                Months.Add(_calendarService.GetMonthForCalendar(ID, theMonth));
            }

            // Single throws if the month holds no day equal to date.Date or more than one such
            // day, and the same holds for the month lookup.
            return Months.Single(month => month.Date == new DateTime(date.Year, date.Month, 1))
                .Days.Single(d => d.Date == date.Date);
        }

        public string GetSubtextForDay(DateTime date)
        {
            var day = GetDay(date);
            // A day with three records gives "3"; a day with none gives an empty string.
            return day.Records.Any() ? day.Records.Count.ToString() : String.Empty;
        }

        public DateTime GetNextDayWithRecords(DateTime lastSelectedDay)
        {
            return GetDayWithinYear(lastSelectedDay, 1);
        }

        public bool AreRecordsWithinNextYear(DateTime lastSelectedDay)
        {
            return CheckForRecords(lastSelectedDay, 1);
        }

        public bool AreRecordsWithinLastYear(DateTime lastSelectedDay)
        {
            return CheckForRecords(lastSelectedDay, -1);
        }

        public DateTime GetPreviousDayWithRecords(DateTime lastSelectedDay)
        {
            return GetDayWithinYear(lastSelectedDay, -1);
        }

        /// <summary>
        /// Steps day by day from the day after lastSelectedDay, checking up to 365 days as
        /// GetDayWithinYear does, and reports whether the day it stopped on has records.
        /// </summary>
        private bool CheckForRecords(DateTime lastSelectedDay, int daysToMoveBy)
        {
            var day = lastSelectedDay.AddDays(daysToMoveBy);
            for (int i = 1; !HasRecordsOnDay(day) && i != 365; day = day.AddDays(daysToMoveBy), i++)
            {}

            return HasRecordsOnDay(day);
        }

        private DateTime GetDayWithinYear(DateTime lastSelectedDay, int daysToMoveBy)
        {
            var day = lastSelectedDay.AddDays(daysToMoveBy);
            // The first day checked is one step from lastSelectedDay, and i counts the days
            // checked. The loop stops at the first day with records or after the 365th day, for
            // example lastSelectedDay plus 365 when moving forward. Each step may load a new
            // month.
            for (int i = 1; !HasRecordsOnDay(day) && i != 365; day = day.AddDays(daysToMoveBy), i++)
            { }

            if (HasRecordsOnDay(day))
            {
                return day;
            }

            // Callers can run AreRecordsWithinNextYear or AreRecordsWithinLastYear first; these
            // scan the same range but return false instead of throwing.
            throw new Exception("No days with records within 1 year");
        }

        public IEnumerable<RecordViewModel> GetRecords(IEnumerable<int> recordIDs)
        {
            return _recordService.GetRecordViewModels(new RecordSearchOptions() {IDs = recordIDs});
        }
    }
}
