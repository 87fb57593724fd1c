/*
 * Holds the current project's calendars and which one is active, choosing the first calendar when
 * none is active. RefreshCalendars reloads the list from ICalendarService, raises change
 * notifications and then fires RefreshCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.ViewModels.Calendars
{
    public class CalendarViewModel : ViewModel
    {
        public event NotificationEvent RefreshCompleted;

        private readonly ICalendarService _calendarService;

        public CalendarViewModel(ICalendarService calendarService)
        {
            _calendarService = calendarService;
            Calendars = calendarService.GetCalendarsForCurrentProject();
            if (Calendars.Any())
            {
                ActiveCalendar = Calendars.First();
            }
        }

        public bool CalendarsExist
        {
            get { return Calendars.Any(); }
        }

        public CalendarItemViewModel ActiveCalendar { get; private set; }

        public List<CalendarItemViewModel> Calendars { get; set; }

        public void RefreshCalendars()
        {
            Calendars = _calendarService.GetCalendarsForCurrentProject();

            // An active calendar is kept across refreshes and still refers to the instance loaded
            // earlier. Only when none is active does the first new calendar take its place.
            if (ActiveCalendar == null && Calendars.Any())
            {
                ActiveCalendar = Calendars.First();

                RaisePropertyChanged(() => ActiveCalendar);
            }

            RaisePropertyChanged(() => CalendarsExist);

            if (RefreshCompleted != null)
            {
                RefreshCompleted();
            }
        }

        public string CalendarButtonText
        {
            get { return "Calendars"; }
        }

        public void SwitchActiveCalendar(int calendarID)
        {
            // Single throws if no calendar, or more than one, has calendarID.
            ActiveCalendar = Calendars.Single(cal => cal.ID == calendarID);
            RaisePropertyChanged(() => ActiveCalendar);
        }
    }
}
