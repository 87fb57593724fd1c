/*
 * Lists dashboards for the current project and fetches a single widget view model by ID.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core.Services
{
    public interface IDashboardService
    {
        IEnumerable<DashboardItemViewModel> GetDashboardsForCurrentProject();
        WidgetItemViewModel GetWidget(int id);
    }
}
