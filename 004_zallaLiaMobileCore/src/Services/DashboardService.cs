/*
 * Builds dashboard and widget view models for the current session's project. Dashboards are read
 * from the repository, kept if they belong to that project, and sorted by name. Each widget
 * becomes a view model holding a record filter and the number of records that match it. The filter
 * combines record definitions (every one in the project, or only the widget's own list) with
 * option-group values taken from each widget field. Fields flagged for the active user match the
 * current user's sync ID. Dynamic option groups are converted by OptionGroupValueMap, and static
 * ones load their values from the user database by ID.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Dashboards;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Filtering;
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Services
{
    class DashboardService : IDashboardService
    {
        private readonly ISessionContext _context;
        private readonly IRecordService _recordService;
        private readonly IRepository<RecordDefinition> _recordDefinitionService;
        private readonly IRepository<MobileDashboard> _dashboardRepo;
        private readonly IRepository<MobileDashboardWidget> _widgetRepo;
        private readonly IDataContext _dataContext;

        public DashboardService(ISessionContext context, IRecordService recordService, IRepository<RecordDefinition> recordDefinitionService, IRepository<MobileDashboard> dashboardRepo, IRepository<MobileDashboardWidget> widgetRepo, IDataContext dataContext)
        {
            _context = context;
            _recordService = recordService;
            _recordDefinitionService = recordDefinitionService;
            _dashboardRepo = dashboardRepo;
            _widgetRepo = widgetRepo;
            _dataContext = dataContext;
        }

        #region IDashboardService

        public IEnumerable<DashboardItemViewModel> GetDashboardsForCurrentProject()
        {
            // Both this query and the iterator it feeds are deferred, so the project filter, the
            // sorting and every widget count run only when the caller enumerates the result.
            var boards = _dashboardRepo.All
                .Where(dash => dash.ProjectID == _context.CurrentProject.ID)
                .OrderBy(dash => dash.Name);

            return GetDashboardViewModels(boards);
        }

        private IEnumerable<DashboardItemViewModel> GetDashboardViewModels(IEnumerable<MobileDashboard> dashboard)
        {
            foreach (var d in dashboard)
            {
                // Each widget is mapped through GetViewModelFromWidget, which builds that widget's
                // filter and runs a record count.
                var dashViewModel = new DashboardItemViewModel(d.ID, d.Name, d.DashboardWidgets.Select(GetViewModelFromWidget));
                yield return dashViewModel;
            }
        }

        public WidgetItemViewModel GetWidget(int id)
        {
            // The project check means a widget ID from another project's dashboard yields null,
            // the same as an unknown ID.
            var widget = _widgetRepo.All.FirstOrDefault(board => board.MobileDashboard.ProjectID == _context.CurrentProject.ID && board.ID == id);
            if (widget != null)
                return GetViewModelFromWidget(widget);
            return null;
        }

        private WidgetItemViewModel GetViewModelFromWidget(MobileDashboardWidget dashboardWidget)
        {
            var dashboard = new WidgetItemViewModel
            {
                Title = dashboardWidget.Name,
                Colour = dashboardWidget.Colour
            };

            // The same filter object is used for the count and stored on the view model, so the
            // count matches the filter handed to the caller.
            var filter = BuildFilter(dashboardWidget);
            dashboard.MatchedRecords = _recordService.GetCount(new RecordSearchOptions { Filter = filter });
            dashboard.Filter = filter;

            return dashboard;
        }

        private RecordFilter BuildFilter(MobileDashboardWidget dashboardWidget)
        {
            // Record definitions are added first, then the option-group values from each widget
            // field.
            var filter = new RecordFilter();

            var recordDefinitions = GetRecordDefinitionsToAdd(dashboardWidget);
            foreach (var definition in recordDefinitions)
            {
                filter.AddRecordDefinition(definition);
            }

            foreach (var dashWidgetField in dashboardWidget.Fields)
            {
                // Active-user fields ignore any configured values and match the current user's
                // sync ID within the field's option group.
                if (dashWidgetField.ActiveUser)
                {
                    var optionGroup = dashWidgetField.OptionGroup;
                    filter.AddOptionGroupValue(new OptionGroupValueMap(new OptionGroupValueViewModel { ObjectID = _context.CurrentUser.UserSyncID, OptionGroupID = dashWidgetField.OptionGroupID }, new FilterOptionGroup { OptionGroupID = dashWidgetField.OptionGroupID, OptionGroupName = optionGroup.Name, OptionGroupType = optionGroup.OptionGroupType }, dashWidgetField.RecordFieldDefinitionID, dashWidgetField.RecordFieldDefinition.RecordDefinitionID));
                }
                else
                {
                    AddValuesToFilter(dashWidgetField, filter);
                }
            }

            return filter;
        }

        private void AddValuesToFilter(MobileDashboardWidgetField dashWidgetField, RecordFilter filter)
        {
            var optionGroup = dashWidgetField.OptionGroup;

            // Dynamic groups are converted in one call, while static groups look up each stored
            // value ID to get that row's sync ID.
            if (optionGroup.IsDynamic)
            {
                filter.AddOptionGroupValues(OptionGroupValueMap.FromDynamicMobileDashboardWidgetField(dashWidgetField));
            }
            else
            {
                var ogvIds = dashWidgetField.Values.Select(val => val.OptionGroupValueID).ToList();
                
                // One "?" placeholder per ID keeps the query parameterised. For example, three IDs
                // give "?, ?, ?", and the IDs are passed in the same order.
                var placeholders = string.Join(", ", ogvIds.Select(val => "?"));
                var sql = $"SELECT * FROM OptionGroupValue WHERE OptionGroupValue.ID IN ({placeholders})";

                var dupa = _dataContext.UserDatabaseConnection.Query<OptionGroupValue>(sql, ogvIds.OfType<object>().ToArray());
                // Rows are keyed by ID so each field value can find its row. A stored value with
                // no matching row makes the lookup below throw KeyNotFoundException.
                var ogvs = dupa.ToDictionary(val => val.ID);

                foreach (var val in dashWidgetField.Values)
                {
                    var ogv = ogvs[val.OptionGroupValueID];

                    filter.AddOptionGroupValue(new OptionGroupValueMap(new OptionGroupValueViewModel { ObjectID = ogv.SyncID }, FilterOptionGroup.FromOptionGroup(optionGroup), dashWidgetField.RecordFieldDefinitionID, dashWidgetField.RecordFieldDefinition.RecordDefinitionID));
                }
            }
        }

        private IEnumerable<RecordDefinition> GetRecordDefinitionsToAdd(MobileDashboardWidget dashboardWidget)
        {
            // When AllRecordDefinitions is set, every definition in the current project is used
            // and the widget's own list is ignored. Otherwise the widget's linked definitions are
            // returned through their RecordDefinition navigation.
            if (dashboardWidget.AllRecordDefinitions)
            {
                var defs = _recordDefinitionService.All.Where(def => def.ProjectID == _context.CurrentProject.ID);
                foreach (var def in defs)
                {
                    yield return def;
                }
            }
            else
            {
                foreach (var def in dashboardWidget.RecordDefinitions)
                {
                    yield return def.RecordDefinition;
                }
            }
        }

        #endregion
    }
}
