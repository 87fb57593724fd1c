/*
 * Builds a LinearLayout of seven centred weekday labels, Monday first, from either constructor;
 * the order matches the Monday-first columns of CalendarGridLayout.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public class CalendarDateHeaderLayout : LinearLayout
    {
        private readonly Context _context;

        /// <summary>
        /// This array sets the label order; changing it without changing the grid's day offset
        /// would misalign headers and columns.
        /// </summary>
        private readonly string[] _days = { "Mon", "Tue", "Wed", "Thur", "Fri", "Sat", "Sun" };

        public CalendarDateHeaderLayout(Context context)
            : base(context)
        {
            _context = context;
            SetupLayout();
        }

        public CalendarDateHeaderLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            _context = context;
            SetupLayout();
        }

        private void SetupLayout()
        {
            foreach (var day in _days)
            {
                // Weight 1 on every label makes them share the row's spare space equally.
                var layoutParams = new LayoutParams(ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent, 1)
                {
                    Gravity = GravityFlags.Center
                };

                var calendarDay = new TextView(_context)
                {
                    LayoutParameters = layoutParams,
                    Gravity = GravityFlags.Center,
                    TextSize = 12,
                    Text = day
                };

                AddView(calendarDay);
            }
        }
    }
}
