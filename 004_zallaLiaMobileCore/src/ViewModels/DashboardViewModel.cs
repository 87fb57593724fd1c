using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// The dashboards of the current project, loaded again each time they are shown, so their
    /// counts follow the records on the device. A widget's filter is passed on through FilterUpdated.
    /// </summary>
    public class DashboardViewModel : ViewModel
    {
        private readonly IDashboardService _dashboardService;

        public DashboardViewModel(IDashboardService dashboardService)
        {
            _dashboardService = dashboardService;
            AllDashboards = new List<DashboardItemViewModel>();
        }

        public event FilterChosen FilterUpdated;

        public List<DashboardItemViewModel> AllDashboards { get; private set; }

        public DashboardItemViewModel ActiveDashboard { get; private set; }

        public void RefreshDataIfDirty()
        {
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
            FilterUpdated?.Invoke(filter);
        }
    }
}
