/*
 * Lays out one calendar month as a seven-column grid of inflated cells. The constructor first
 * builds the list of dates, which also sets ColumnCount and RowCount. It then computes the usable
 * screen space, sizes one cell per date and adds the cells in row order. Cells outside the month
 * are greyed and ignore clicks. Clicking a day in the month clears the previous highlight,
 * highlights that cell and passes the view model and date to the click action.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Core.ViewModels.Calendars;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    sealed class CalendarGridLayout : GridLayout
    {

        /// <summary>
        /// One entry per cell in grid order, so a date's index equals its cell number.
        /// </summary>
        private readonly List<DateTime> _datesInCalendarMonth;

        private readonly Activity _activity;

        private readonly DateTime _calendarMonth;

        private readonly CalendarItemViewModel _viewModel;

        private readonly Action<CalendarItemViewModel, DateTime> _clickAction;

        private const int TopPadding = 10;

        /// <summary>
        /// Tracks the single highlighted cell of this grid so the next click can reset it.
        /// </summary>
        private View _lastSelected;

        private TextView _lastSelectedText;

        public CalendarGridLayout(Activity activity, DateTime calendarMonthTime, CalendarItemViewModel viewModel, Action<CalendarItemViewModel, DateTime> clickAction)
            : base(activity)
        {


            _activity = activity;
            _calendarMonth = calendarMonthTime;
            _viewModel = viewModel;
            _clickAction = clickAction;
            // Must run before the loop below, which reads the RowCount and ColumnCount this call
            // sets.
            _datesInCalendarMonth = CreateDaysInMonth();
            this.SetBackgroundColor(Color.Rgb(235,235,235));
			this.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            float totalUseableHeight;
            float cellUseableWidth;
            // The out arguments follow the callee's order, height then width, so cellUseableWidth
            // receives the height and totalUseableHeight the width; RezieCell takes them back in
            // width, height order, so each value reaches its matching use.
            CalculateScreenDimensions(activity, out cellUseableWidth, out totalUseableHeight);

            int cellNumber = 0;
            for (int row = 0; row < this.RowCount; row++)
            {
                for (int column = 0; column < this.ColumnCount; column++)
                {
                    View calendarGridCell = GetCalenderGridView(cellNumber);
                    RezieCell(activity, totalUseableHeight, column, cellUseableWidth, calendarGridCell);
                    this.AddView(calendarGridCell);
                    cellNumber++;
                }
            }
        }

        private void RezieCell(Activity activity, float useableWidth, int column, float useableHeight, View calendarGridCell)
        {
            // For example, 1000 px of usable width gives 142 px per cell.
            int width = (int)(useableWidth / this.ColumnCount);

            // On phones the first and last columns are widened by one bump each, matching the two
            // bumps subtracted from the usable width.
            if (!activity.IsTabletDevice())
            {
                if (column == 0 || column == this.ColumnCount - 1)
                {
                    width = width + (int)this.Resources.GetDimension(Resource.Dimension.text_grey_width_bump_for_mobile);
                }
            }

            // useableHeight is truncated before the division, so 1500.7 px over 6 rows gives 250
            // px per cell.
            var calendarGridViewCellParams = new LayoutParams(new ViewGroup.LayoutParams(width, (int)useableHeight / this.RowCount));
            calendarGridViewCellParams.SetMargins(1, 1, 1, 1);
            calendarGridCell.LayoutParameters = calendarGridViewCellParams;
            // Only the last column gets the extra right margin on its texts.
            if (column == this.ColumnCount - 1)
            {
                AdjustEdgeMargins(calendarGridCell);
            }
        }

        /// <summary>
        /// By default the usable height is the display height minus the calendar header, day
        /// header, status bar and action bar, and the usable width is the display width minus two
        /// bumps. Tablets in portrait use half of the height left after the headers, minus the
        /// bars, and the full width. Tablets in landscape keep the default height but use half the
        /// display width.
        /// </summary>
        private void CalculateScreenDimensions(Activity activity, out float useableHeight, out float useableWidth)
        {
            var metrics = ((Context)activity).Resources.DisplayMetrics;
            useableHeight = (metrics.HeightPixels - (this.Resources.GetDimension(Resource.Dimension.calendar_header) + this.Resources.GetDimension(Resource.Dimension.calendar_day_header) + activity.GetStatusBarHeight() + activity.GetActionBarHeight()));
            useableWidth = (metrics.WidthPixels - (this.Resources.GetDimension(Resource.Dimension.text_grey_width_bump_for_mobile) * 2));


            if (activity.IsTabletDevice() && ((Context)activity).Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Portrait)
            {
                // For example, 2000 px high with 200 px of headers, a 50 px status bar and a 100
                // px action bar gives 1800 / 2 - 150 = 750 px.
                useableHeight = (metrics.HeightPixels - (this.Resources.GetDimension(Resource.Dimension.calendar_header) + this.Resources.GetDimension(Resource.Dimension.calendar_day_header))) / 2f - activity.GetStatusBarHeight() - activity.GetActionBarHeight();
                useableWidth = metrics.WidthPixels;
                return;
            }
            if (activity.IsTabletDeviceAndLandscape())
            {
                useableWidth = metrics.WidthPixels / 2f;
            }
        }

        private void AdjustEdgeMargins(View calendarGridCell)
        {
            // The right margin is one bump plus 5 px; both texts must have RelativeLayout
            // parameters or the casts below throw.
            int marginWidth = (int)this.Resources.GetDimension(Resource.Dimension.text_grey_width_bump_for_mobile) + 5;
            TextView calendarDay = calendarGridCell.FindViewById<TextView>(Resource.Id.calendarGridViewDayNumber);

            var paramsLayout = (RelativeLayout.LayoutParams)calendarDay.LayoutParameters;
            paramsLayout.SetMargins(0, TopPadding, marginWidth, 0);
            calendarDay.LayoutParameters = paramsLayout;

            TextView calendarViaDay = calendarGridCell.FindViewById<TextView>(Resource.Id.calendarGridViaView);

            var paramsLayoutVia = (RelativeLayout.LayoutParams)calendarViaDay.LayoutParameters;
            paramsLayoutVia.SetMargins(0, 0, marginWidth, TopPadding);
            calendarViaDay.LayoutParameters = paramsLayoutVia;
        }

        private List<DateTime> CreateDaysInMonth()
        {
            var returnCollection = new List<DateTime>();
            var firstOfMonth = new DateTime(_calendarMonth.Year, _calendarMonth.Month, 1);

            // Counts the days back to the Monday that starts the first week: Monday gives 0,
            // Wednesday 2, Sunday 6.
            int dayOffset = firstOfMonth.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)firstOfMonth.DayOfWeek - 1;

            int numberOfDays = 0;
            // Adds the trailing days of the previous month, oldest first.
            for (int i = dayOffset; i > 0; i--)
            {
                returnCollection.Add(firstOfMonth.AddDays(-i));
                numberOfDays++;
            }

            var daysInMonth = DateTime.DaysInMonth(_calendarMonth.Year, _calendarMonth.Month);

            for (int i = 0; i < daysInMonth; i++)
            {
                returnCollection.Add(firstOfMonth.AddDays(i));
                numberOfDays++;
            }


            var firstOfNextMonth = firstOfMonth.AddMonths(1);

            int extraDays = 0;
            // Pads with days of the next month until the count is a multiple of 7; a 30-day month
            // starting on Wednesday gives 2 + 30 = 32 cells, padded by 3 to 35, which is 5 rows.
            while ((numberOfDays % 7) != 0)
            {
                returnCollection.Add(firstOfNextMonth.AddDays(extraDays));
                numberOfDays++;
                extraDays++;
            }

            this.ColumnCount = 7;
            // RowCount ranges from 4 to 6: 28 days starting on Monday fill 4 rows, while 31 days
            // starting on Sunday need 6 + 31 = 37 cells, padded to 42.
            this.RowCount = numberOfDays / this.ColumnCount;

            return returnCollection;
        }

        private View GetCalenderGridView(int position)
        {
            var layout = _activity.LayoutInflater.Inflate(Resource.Layout.CalendarGridLayoutItem, null);
            layout.Clickable = true;
            // position is captured per cell, so each handler looks up its own date.
            layout.Click += (sender, args) =>
                {
                    // Only days of the displayed month respond; clicks on padding days do nothing.
                    if (_datesInCalendarMonth[position].Month == _calendarMonth.Month)
                    {
                        ResetSelections();
                        var gridCellText = layout.FindViewById<TextView>(Resource.Id.calendarGridViewDayNumber);
                        gridCellText.SetTextColor(Color.Rgb(80, 160, 75));
                        layout.SetBackgroundColor(Color.Rgb(245, 250, 235));
                        _lastSelected = layout;
                        _lastSelectedText = gridCellText;

                        _clickAction(_viewModel, _datesInCalendarMonth[position]);
                    }
                };

            SetupCellTextAndColour(position, layout);
            return layout;
        }

        private void SetupCellTextAndColour(int position, View layout)
        {
            var gridCellText = layout.FindViewById<TextView>(Resource.Id.calendarGridViewDayNumber);
            gridCellText.Text = _datesInCalendarMonth[position].Day.ToString();
            var date = _datesInCalendarMonth[position];

            var gridCellTareaText = layout.FindViewById<TextView>(Resource.Id.calendarGridViaView);
            gridCellTareaText.Text = _viewModel.GetSubtextForDay(date);
            // The box background is applied only when the view model returns non-empty subtext.
            if (gridCellTareaText.Text != "")
            {
                gridCellTareaText.SetBackgroundResource(Resource.Drawable.ViaBoxView);

            }

            // Padding days get a grey background and grey number; days of the month get white,
            // which is the colour ResetSelections restores.
            if (date.Month != _calendarMonth.Month)
            {
                layout.SetBackgroundColor(Color.Rgb(245, 245, 245));
                gridCellText.SetTextColor(Color.Rgb(190, 190, 190));
            }
            else
            {
                layout.SetBackgroundColor(Color.White);
            }
        }

        private void ResetSelections()
        {
            // Does nothing before the first selection; afterwards it restores a white background
            // and black number text on the previous cell.
            if (_lastSelected != null)
            {
                if (_lastSelected!= null)
                {
                    _lastSelected.SetBackgroundColor(Color.White);
                }
                if (_lastSelectedText != null)
                {
                    _lastSelectedText.SetTextColor(Color.Black);
                }
            }
        }
    }
}
