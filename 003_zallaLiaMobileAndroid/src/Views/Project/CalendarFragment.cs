using System;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels.Calendars;

namespace zallaLia.Mobile.Android.Views.Project
{
    /// <summary>
    /// The month calendar of the project (a CalendarView, when the project has calendars) and the
    /// records of the day last tapped.
    /// </summary>
    public class CalendarFragment : MvxFragment, ICalendarFragment
    {
        private TextView _monthHeader;
        private TextView _dayHeader;
        private MvxListView _records;
        private CalendarView _calendarView;
        private DateTime _headerDate = DateTime.Now;

        public new CalendarViewModel ViewModel
        {
            get { return (CalendarViewModel)DataContext; }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            this.RetainInstance = true;

            var view = this.BindingInflate(Resource.Layout.CalendarFragment, null);
            _monthHeader = view.FindViewById<TextView>(Resource.Id.calendarMonthHeader);
            _dayHeader = view.FindViewById<TextView>(Resource.Id.calendarDayHeader);
            _records = view.FindViewById<MvxListView>(Resource.Id.calendarRecords);
            view.FindViewById<Button>(Resource.Id.calendarButton).Click += (sender, args) => ShowCalendarsDialog();

            // The calendar pages need at least one calendar, so the view is only made when one
            // exists; it finds this fragment through the activity's CurrentFragment.
            if (ViewModel.CalendarsExist)
            {
                _calendarView = new CalendarView(Activity, null);
                view.FindViewById<FrameLayout>(Resource.Id.calendarContainer).AddView(_calendarView);
            }
            SetDateTimeHeader(_headerDate);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            this.Activity.ActionBar.Title = "Calendars";
        }

        /// <summary>
        /// Lists the calendars by name; the picked one becomes active and the pages show its months.
        /// </summary>
        private void ShowCalendarsDialog()
        {
            var builder = new DialogBuilder(Activity);
            builder.SetItems(ViewModel.Calendars.Select(calendar => calendar.Name).ToArray(), (sender, args) =>
            {
                ViewModel.SwitchActiveCalendar(ViewModel.Calendars[args.Which].ID);
                _calendarView.Refresh();
            });
            var dialog = builder.Create();
            dialog.Show();
            dialog.SetCustomTheme();
        }

        /// <summary>
        /// The pager may call this while the layout is still being made, so the month is kept
        /// and shown once the header exists.
        /// </summary>
        public void SetDateTimeHeader(DateTime date)
        {
            _headerDate = date;
            if (_monthHeader != null)
            {
                _monthHeader.Text = date.ToString("MMMM yyyy");
            }
        }

        /// <summary>
        /// Shows the records of the tapped day of the calendar.
        /// </summary>
        public void UpdateDates(CalendarItemViewModel calendar, DateTime date)
        {
            _dayHeader.Text = date.ToString("D");
            _records.ItemsSource = calendar.GetDay(date).Records;
        }
    }
}
