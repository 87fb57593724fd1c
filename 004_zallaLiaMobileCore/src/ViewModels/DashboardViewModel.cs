using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// The dashboards of the current project. They are loaded when first shown and again once
    /// they may be stale: after a sync changed the project, or after a widget opened the records.
    /// A widget's filter is passed on through FilterUpdated.
    /// </summary>
    public class DashboardViewModel : ViewModel
    {
        private readonly IDashboardService _dashboardService;
        private readonly ISessionContext _session;
        private bool _isDirty = true;
        private int _loadedSyncDelta;

        public DashboardViewModel(IDashboardService dashboardService, ISessionContext session)
        {
            _dashboardService = dashboardService;
            _session = session;
            AllDashboards = new List<DashboardItemViewModel>();
        }

        public event FilterChosen FilterUpdated;

        public List<DashboardItemViewModel> AllDashboards { get; private set; }

        public DashboardItemViewModel ActiveDashboard { get; private set; }

        public void RefreshDataIfDirty()
        {
            var syncDelta = _session.CurrentProject.SyncDelta;
            if (!_isDirty && syncDelta == _loadedSyncDelta)
                return;

            _isDirty = false;
            _loadedSyncDelta = syncDelta;
            AllDashboards = _dashboardService.GetDashboardsForCurrentProject().ToList();
            foreach (var dashboard in AllDashboards)
                dashboard.FilterSelected += OnFilterSelected;

            // The active dashboard is kept across a reload when it still exists.
            ActiveDashboard = AllDashboards.FirstOrDefault(dashboard => dashboard.ID == ActiveDashboard?.ID) ?? AllDashboards.FirstOrDefault();
            RaisePropertyChanged(() => AllDashboards);
            RaisePropertyChanged(() => ActiveDashboard);
        }

        public void SetActiveDashboard(int id)
        {
            ActiveDashboard = AllDashboards.FirstOrDefault(dashboard => dashboard.ID == id);
            RaisePropertyChanged(() => ActiveDashboard);
        }

        private void OnFilterSelected(RecordFilter filter)
        {
            _isDirty = true;
            FilterUpdated?.Invoke(filter);
        }
    }
}
