/*
 * Contract for a calendar fragment that exposes its FragmentActivity and calendar view model and
 * sets a header from a date.
 */
using AndroidX.Fragment.App;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Calendars;
using System;

namespace zallaLia.Mobile.Android.Views.Project
{
    public interface ICalendarFragment
    {
        FragmentActivity Activity { get; }

        CalendarViewModel ViewModel { get; }

        void SetDateTimeHeader(DateTime date);
    }
}
