/*
 * The grid is built in code once the view model is set. A header line comes first, then one line
 * per row, with cells in the same order as the header. OnResume and OnPause report to the view
 * model when the screen appears and disappears.
 */
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels.ProgressSchedules;

namespace zallaLia.Mobile.Android.Views.Project.ProgressSchedule
{
    /// <summary>
    /// A progress schedule as a grid: the column names, then a line per row with its info cells
    /// and one button per step (completion and colour) that opens the step's record.
    /// </summary>
    [Activity(Label = "Progress Schedule")]
    public class ProgressScheduleView : BaseMvxActivity
    {
        public new ProgressScheduleViewModel ViewModel => (ProgressScheduleViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            ViewModel?.OnViewDidLoad();
            SetContentView(Resource.Layout.ProgressScheduleView);
            Title = ViewModel.Name;

            var grid = FindViewById<LinearLayout>(Resource.Id.progressScheduleGrid);
            var header = NewLine(grid, Resource.Id.progressScheduleHeader);
            // Info names come before step names, which matches each row: info cells first, then
            // step cells. This keeps each cell under its column.
            foreach (var name in ViewModel.InfoColumns.Select(column => column.Name).Concat(ViewModel.StepColumns.Select(column => column.Name)))
            {
                header.AddView(new TextView(this) { Text = name });
            }
            foreach (var row in ViewModel.Rows)
            {
                var line = NewLine(grid, Resource.Id.progressScheduleRow);
                foreach (var cell in row.InfoCells)
                {
                    line.AddView(new TextView(this) { Text = cell.Value });
                }
                foreach (var cell in row.StepCells)
                {
                    // A step with no cell still takes its place, shown as "-", so the later steps
                    // stay under their own columns.
                    if (cell == null)
                    {
                        line.AddView(new TextView(this) { Text = "-" });
                        continue;
                    }
                    // For example, a status of 40 shows as "40%" followed by the colour.
                    var button = new Button(this) { Text = $"{cell.CompletionStatus}% {cell.CompletionColour}" };
                    // Each loop pass has its own cell, so each button opens its own step's record.
                    button.Click += (sender, args) => ViewModel.NavigateToRecord(cell.StepRecordId);
                    line.AddView(button);
                }
            }
        }

        private LinearLayout NewLine(ViewGroup grid, int id)
        {
            var line = new LinearLayout(this) { Id = id };
            grid.AddView(line);
            return line;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs after base.OnResume, once the activity is back in front.
            ViewModel?.OnViewDidAppear();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel?.OnViewDidDisappear();
        }
    }
}
