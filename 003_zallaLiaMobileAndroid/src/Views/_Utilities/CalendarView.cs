/*
 * Pager of calendar months: on construction and on each Refresh it builds a new
 * CalendarPageAdapter from the host ProjectFragmentActivity's current CalendarFragment. It wires
 * UpdateDates as the day click action, then jumps without animation to the current month's page.
 */
using Android.Content;
using Android.Database;
using Android.Util;
using Android.Widget;
using zallaLia.Mobile.Android.Views.Project;
using zallaLia.Mobile.Core.ViewModels.Calendars;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public sealed class CalendarView : NestingViewPager
    {
        public CalendarView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Refresh();
        }

        public void Refresh()
        {
            var fragment = (CalendarFragment) (Context as ProjectFragmentActivity).CurrentFragment;

            var calendarPageAdapter = new CalendarPageAdapter(fragment, fragment.UpdateDates);
            Adapter = calendarPageAdapter;

            SetCurrentItem(calendarPageAdapter.StartingPage,false);
        }
    }
}
