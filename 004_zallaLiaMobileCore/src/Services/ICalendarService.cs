/*
 * Lists the current project's calendars and builds one month of a chosen calendar view, given the
 * view's ID and a DateTime for the month.
 */
using System;
using System.Collections.Generic;

using zallaLia.Mobile.Core.ViewModels.Calendars;

namespace zallaLia.Mobile.Core.Services
{
    public interface ICalendarService
    {
        CalendarMonthViewModel GetMonthForCalendar(int calendarViewID, DateTime month);
        List<CalendarItemViewModel> GetCalendarsForCurrentProject();
    }
}
