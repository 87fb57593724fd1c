using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using zallaLia.Mobile.Android.Services.Adapters;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Views.Project
{
    /// <summary>
    /// The project's records: a tapped row opens the record (or a placeholder's form); the menu
    /// filters them and sorts them by date modified or by due date (in sections).
    /// </summary>
    [Activity(Label = "Records")]
    public class RecordListView : BaseMvxActivity
    {
        private readonly Dictionary<IMenuItem, System.Action> _menuItems = new Dictionary<IMenuItem, System.Action>();
        private ListView _records;
        private RecordListAdapter _adapter;

        public new RecordListViewModel ViewModel => (RecordListViewModel)DataContext;

        protected override void OnViewModelSet()
        {
            ViewModel.OnViewDidLoad();
            SetContentView(Resource.Layout.RecordListView);

            _records = FindViewById<ListView>(Resource.Id.records);
            _records.ItemClick += (sender, args) => _adapter[args.Position]?.ListItemTappedCommand.Execute(null);
            // The project home keeps one list view model for every visit, so the handler goes with this screen.
            ViewModel.DataSourceUpdated += OnDataSourceUpdated;
        }

        private void OnDataSourceUpdated()
        {
            RunOnUiThread(() =>
            {
                _adapter = new RecordListAdapter(this, ViewModel.DataSource, ViewModel.ShowSections);
                _records.Adapter = _adapter;
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.OnViewDidAppear();
            // Records saved, rolled back or uploaded meanwhile are read again.
            ViewModel.UpdateDataSource();
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.OnViewDidDisappear();
        }

        protected override void OnDestroy()
        {
            ViewModel.DataSourceUpdated -= OnDataSourceUpdated;
            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            _menuItems.Add(menu.Add("Filter"), () => new FilterDialog(this, ViewModel.FilterViewModel, () => ViewModel.UpdateDataSource()).Show());
            foreach (var option in ViewModel.SortOptions)
                _menuItems.Add(menu.Add("Sort by " + option.Key), option.Value);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (_menuItems.TryGetValue(item, out var action))
            {
                action();
                return true;
            }
            return base.OnMenuItemSelected(featureId, item);
        }
    }
}
