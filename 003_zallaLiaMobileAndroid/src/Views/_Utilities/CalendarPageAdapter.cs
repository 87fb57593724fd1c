/*
 * Pager adapter that serves calendar month pages. Each page is a new CalendarGridLayout for the
 * month (position - StartingPage) months from the moment the adapter was created, so StartingPage
 * is the current month's page. SetPrimaryItem records the shown position and updates the
 * fragment's date header.
 */
using System;
using System.Linq;
using Android.App;
using Android.Database;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using zallaLia.Mobile.Android.Views.Project;
using zallaLia.Mobile.Core.ViewModels.Calendars;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public class CalendarPageAdapter : PagerAdapter
    {
        public const int MaxPages = 119988;

        public readonly int StartingPage;

        private readonly ICalendarFragment _fragment;

        private readonly CalendarItemViewModel _viewModel;

        private DateTime _initialDate;

        private readonly Action<CalendarItemViewModel, DateTime> _action;

        public int CurrernPosition { get; set; }

        public CalendarPageAdapter(ICalendarFragment fragment, Action<CalendarItemViewModel, DateTime> action)
        {
            _fragment = fragment;
            _viewModel = _fragment.ViewModel.ActiveCalendar;
            _action = action;
            _initialDate = DateTime.Now;
            // While StartingPage and CurrernPosition are still 0, MonthDiff(MinValue) equals 13
            // minus the current month index (Month + Year*12). StartingPage is therefore the
            // number of months from January of year 1 to now, and page 0 shows January of year 1.
            StartingPage = -MonthDiff(DateTime.MinValue);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object object1)
        {
            // The page view itself is the key returned by InstantiateItem, so an identity
            // comparison is enough.
            return view == object1;
        }

        public override int Count
        {
            get { return MaxPages; }
        }

        public override Java.Lang.Object InstantiateItem(View container, int position)
        {
            var calendarGridLayout = new CalendarGridLayout(_fragment.Activity, _initialDate.AddMonths(position - StartingPage), _viewModel, _action)
                                         {
                                             LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                                         };
            var container1 = container as ViewGroup;
            if (container1 != null)
            {
                // The view is inserted at index 0, and the same view is returned as the page key.
                container1.AddView(calendarGridLayout, 0);
            }
            
            return calendarGridLayout;
        }

        public override void DestroyItem(View container, int position, Java.Lang.Object object1)
        {
            (container as ViewGroup).RemoveView((CalendarGridLayout)object1);
        }

        public override void SetPrimaryItem(View container, int position, Java.Lang.Object @object)
        {
            CurrernPosition = position;
            base.SetPrimaryItem(container, position, @object);
            _fragment.SetDateTimeHeader(_initialDate.AddMonths(position - StartingPage));
        }

        public int MonthDiff(DateTime newDate)
        {
            // Gives the page offset from the current position to newDate's month; when the current
            // page is the starting page, a date three months ahead gives 3.
            return newDate.Month+(newDate.Year*12) - (_initialDate.Month+(_initialDate.Year*12))+StartingPage - CurrernPosition;
        }

    }
}
