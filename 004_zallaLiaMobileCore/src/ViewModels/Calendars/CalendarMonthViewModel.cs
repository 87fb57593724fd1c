/*
 * Plain holders for a calendar month and its days. CalendarItemViewModel finds a month by Date as
 * its first day, and a day by the date part of Date.
 */
using System;
using System.Collections.ObjectModel;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.ViewModels.Calendars
{
    public class CalendarMonthViewModel : ViewModel
    {
        public DateTime Date { get; set; }

        public ObservableCollection<CalendarDayViewModel> Days { get; set; }
    }
    public class CalendarDayViewModel
    {
        public DateTime Date { get; set; }

        public ObservableCollection<RecordViewModel> Records { get; set; }
    }
}
