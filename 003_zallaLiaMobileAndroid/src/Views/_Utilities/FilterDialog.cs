/*
 * Shows a chain of filter dialogs over a FilterViewModel. The first dialog lists the view model's
 * items as checkboxes, and each tap toggles that item in the view model. A custom button row under
 * the list decides what happens to those pending toggles. Done commits them, and None clears every
 * item and commits; both then run the onComplete callback. All cancels the pending toggles and
 * closes without that callback. Groups opens a list of the available filter fields, and tapping a
 * field opens a dialog of its option values.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Filtering;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public partial class FilterDialog
    {
        private readonly Context _context;
        private readonly FilterViewModel _viewModel;
        private readonly System.Action _onComplete;

        /// <summary>
        /// Snapshot of each item's Selected flag, taken when the list dialog is built. It sets the
        /// rows' initial checks, and its length bounds the None loop.
        /// </summary>
        private bool[] _checkedItems;

        public FilterDialog(Context context, FilterViewModel viewModel, System.Action onComplete)
        {
            _context = context;
            _viewModel = viewModel;
            _onComplete = onComplete;
        }

        public void Show()
        {
            var dialog = CreateFilterDialog();
            dialog.Show();
            dialog.SetCustomTheme();

            var button = dialog.GetButton((int)DialogButtonType.Positive);
            button.Click += (sender, args) =>
            {
                var dialog2 = CreateFilterDialog_OptionGroups(_viewModel.FilterFields);
                dialog2.Show();
                dialog2.SetCustomTheme();
            };
        }

        #region Field Value Filters
        private AlertDialog CreateFilterDialog()
        {
            var builder = new DialogBuilder(_context);
            builder.SetTitle("Record Defintion");

            _checkedItems = _viewModel.Items.Select(item => item.Selected).ToArray();

            // Names follow the order of _viewModel.Items, so a row's position is also that item's
            // index, which Handler relies on.
            builder.SetMultiChoiceItems(_viewModel.Items.Select(item => item.Name.ToString()).ToArray(), _checkedItems, Handler);

            var dialog = builder.Create();
            AddButtonsToDialog(dialog, _checkedItems);

            return dialog;
        }

        private void Handler(object o, DialogMultiChoiceClickEventArgs dialogMultiChoiceClickEventArgs)
        {
            // Which is the tapped row's position; a tap toggles the item whether the row was
            // checked or unchecked.
            _viewModel.ToggleSelection(_viewModel.Items[dialogMultiChoiceClickEventArgs.Which]);
        }

        private void AddButtonsToDialog(AlertDialog dialog, bool[] checkedItems)
        {
            var inflater = Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            // Without an inflater the dialog shows only the list, with no button row.
            if(inflater != null)
            {
                var customLayout = inflater.Inflate(Resource.Layout.CustomFilterButtonsLayout, null);
                dialog.SetView(customLayout);

                var btnAll = customLayout.FindViewById<Button>(Resource.Id.sbtn_filter_all);
                btnAll.SetBackgroundColor(Color.White);
                btnAll.SetTextColor(Color.Black);
                btnAll.Click += (sender, args) =>
                {
                    // Discards toggles made since the last commit and closes; _onComplete is not
                    // called.
                    _viewModel.CancelPending();
                    dialog.Dismiss();
                };

                var btnNone = customLayout.FindViewById<Button>(Resource.Id.sbtn_filter_none);
                btnNone.SetBackgroundColor(Color.White);
                btnNone.SetTextColor(Color.Black);
                btnNone.Click += (sender, args) =>
                {
                    var list = dialog.ListView;
                    // Relies on Items still having as many entries as when the snapshot was taken.
                    // Each visible row is unchecked, and every item's Selected flag is cleared.
                    for (var i = 0; i < checkedItems.Length; i++)
                    {
                        if (list.IsItemChecked(i))
                            list.SetItemChecked(i, false);
                        _viewModel.Items[i].SetSelected(false);
                    }

                    // Earlier pending toggles are discarded before committing. The dialog then
                    // closes and _onComplete runs.
                    _viewModel.CancelPending();
                    _viewModel.CommitPending();
                    dialog.Dismiss();

                    _onComplete();
                };

                var btnGroups = customLayout.FindViewById<Button>(Resource.Id.sbtn_filter_group);
                btnGroups.SetBackgroundColor(Color.White);
                btnGroups.SetTextColor(Color.Black);
                btnGroups.Click += (sender, args) =>
                {
                    var dialog2 = CreateFilterDialog_OptionGroups(_viewModel.FilterFields);
                    dialog2.Show();
                    dialog2.SetCustomTheme();
                };

                var btnDone = customLayout.FindViewById<Button>(Resource.Id.sbtn_filter_done);
                btnDone.SetBackgroundColor(Color.White);
                btnDone.SetTextColor(Color.Black);
                btnDone.Click += (sender, args) =>
                {
                    // Commits the toggles from this dialog before closing, so _onComplete runs
                    // against the updated selection.
                    _viewModel.CommitPending();
                    dialog.Dismiss();

                    _onComplete();
                };
            }
        }
        #endregion

        #region Field Option Groups Filters
        private AlertDialog CreateFilterDialog_OptionGroups(FilterFieldsContainer filterFields)
        {
            var builder = new DialogBuilder(_context);
            builder.SetTitle("Option Groups");

            // Display names keep the order of AvailableFields, so args.Position indexes the tapped
            // field directly.
            var array = filterFields.AvailableFields.Select(field => field.DisplayName).ToArray();
            
            var listView = new ListView(_context)
            {
                Adapter = new ArrayAdapter<string>(_context, global::Android.Resource.Layout.SimpleListItem1, array)
            };
            // Each tap opens a new values dialog on top, and this list stays open underneath.
            listView.ItemClick += (sender, args) =>
            {
                var selectedFilds = filterFields.AvailableFields[args.Position];

                var dialog2 = CreateFilterDialog_OptionValues(selectedFilds);
                dialog2.Show();
                dialog2.SetCustomTheme();
            };

            builder.SetView(listView);
            // Ok only closes the dialog; Cancel calls CancelPendingSelections on the filter fields
            // before closing.
            builder.SetPositiveButton("Ok", (sender, args) => { });
            builder.SetNegativeButton("Cancel", (sender, args) => { filterFields.CancelPendingSelections(); });

            return builder.Create();
        }
        #endregion
    }
}
