/*
 * Builds the view models behind the plan screens, mostly from SQL run on the user database
 * connection and partly from repositories, and scopes most lookups to the session's current
 * project and user. GetPlanViewModel loads one plan, then fills it with pins, workflows, hotspots
 * and a shared plan manager. Pins start as bare positions from GetBasicPinsForPlan, and
 * GetDetailedPins joins them to record view models fetched in one batch. Plan groups form a tree
 * through ParentId, and the group listings count plans, pins and hotspots across that tree. Plans
 * with PlanGroupID 0 appear under a synthetic group with ID 0.
 */
namespace zallaLia.Mobile.Core.Services
{
    using Data;
    using Data.Plans;
    using Data.Records;
    using ViewModels;
    using ViewModels.Forms;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ViewModels.Filtering;
    using ViewModels.Plans;
    using Annotations;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Every SQL statement here binds its values to ? placeholders, in the order given after the
    /// query text, except the IN list in GetAllPlanListItemsByIds.
    /// </summary>
    internal class PlanService : IPlanService
    {
        private readonly ISessionContext _sessionContext;
        private readonly IRecordDefinitionService _recordDefinitionService;
        private readonly IDataContext _dataContext;
        private readonly IWorkflowService _workflowService;
        /// <summary>
        /// One manager is built per service and handed to every plan view model that
        /// GetPlanViewModel returns, so they all share it.
        /// </summary>
        private readonly IPlanManager _manager;
        private readonly IRecordService _recordService;
        private readonly IPlanRepository _planRepository;
        private readonly IRepository<OptionGroupValue> _optionGroupValueRepository;
        private readonly IPlanUserRepository _planUserRepository;
        private readonly IRepository<PlanGroup> _planGroupRepository;
        /// <summary>
        /// Used both as the display name of the group of ungrouped plans and as the key that sorts
        /// that group last in GetAllPlanGroups.
        /// </summary>
        private readonly string _unassignedGroupName = "UNASSIGNED";

        public PlanService(IRecordService recordService,
                            ISessionContext sessionContext,
                            IRecordDefinitionService recordDefinitionService,
                            IDataContext dataContext,
                            IWorkflowService workflowService,
                            IPlanUserRepository planUserRepository,
                            IPlanRepository planRepository,
                            IRepository<OptionGroupValue> optionGroupRepository,
                            IRepository<PlanGroup> planGroupRepository)
        {
            _sessionContext = sessionContext;
            _recordDefinitionService = recordDefinitionService;
            _dataContext = dataContext;
            _workflowService = workflowService;
            // The manager gets this service before the remaining fields are set, so it must not
            // call back into the service during construction.
            _manager = new PlanManager(recordService, this);
            _recordService = recordService;
            _planUserRepository = planUserRepository;
            _planRepository = planRepository;
            _optionGroupValueRepository = optionGroupRepository;
            _planGroupRepository = planGroupRepository;
        }

        #region Public

        /// <summary>
        /// Returns null when the current project has no plan with this ID, and skips all further
        /// loading in that case.
        /// </summary>
        public PlanViewModel GetPlanViewModel(int id, int optionGroupValueId = 0)
        {
            // The plan query sets the visibility and enabling flags to constant 1, so every plan
            // loaded here starts with pins, hotspots, selection, pin creation and duplication
            // turned on.
            var query =
                    @"   SELECT
                                            Plan.ID AS ObjectID,
                                            Plan.Name AS Name,
                                            Plan.StorageKey AS StorageKey,
                                            Plan.WidthInPixels AS WidthInPixels,
                                            Plan.HeightInPixels AS HeightInPixels,
                                            1 AS PinsVisible,
                                            1 AS HotspotsVisible,
                                            1 AS SelectionEnabled,
                                            1 AS CreatePinEnabled,
                                            1 AS DuplicatePinEnabled

                                FROM
                                            Plan

                                WHERE
                                            Plan.ProjectID = ?
                                            AND
                                            Plan.ID = ?
                            ";
            var viewModel = _dataContext.UserDatabaseConnection.Query<PlanViewModel>(query, _sessionContext.CurrentProject.ID, id).SingleOrDefault();

            if (viewModel == null)
            {
                return null;
            }

            viewModel.Pins = new ObservableCollection<PinViewModel>();
            viewModel.FilterViewModel = new FilterViewModel(_recordDefinitionService.GetAllRecordDefinitions());
            viewModel.PlanManager = _manager;

            // Pins hold only position, colour, icon and the duplicate flag. Record details are
            // loaded later through GetDetailedPins.
            viewModel.Pins = new ObservableCollection<PinViewModel>(GetBasicPinsForPlan(viewModel.ObjectID));

            // The two calls differ only in their flag argument. The false result goes to the pin
            // creation list and the true result to the list of all workflows.
            viewModel.AvailableWorkflowsForPinCreation = _workflowService.GetAvailableWorkflows(false).ToList();
            viewModel.AllAvailableWorkflows = _workflowService.GetAvailableWorkflows(true).ToList();

            viewModel.ClusteringEnabled = true;

            // Uses the plan ID passed in, which equals viewModel.ObjectID, to collect the hotspots
            // mapped to the given option group value.
            viewModel.HotspotsFromQrCode = GetHotspotsIdsWithOptionGroupValueForPlan(optionGroupValueId,id).ToList();

            FillPlanWithHotspots(viewModel);

            return viewModel;
        }

        /// <summary>
        /// Computes per record whether the current user may duplicate its pin. Two temp tables hold
        /// the user's role IDs and the user's IsSystemAdministrator value, and the main query reads
        /// them in its CanDuplicate expression. Pins come only from records found in both
        /// OpenRecords and RecordRoles.
        /// </summary>
        public IEnumerable<PinViewModel> GetBasicPinsForPlan(int planID)
        {
            var currentUser = _sessionContext.CurrentUser.ID;

            var database = _dataContext.UserDatabaseConnection;

            // These creates have no IF NOT EXISTS, so each call depends on the drops at the end of
            // the previous call having run.
            database.Execute("create TEMP table temp.tempRoles (roleid);");
            database.Execute("create TEMP table temp.VariableTable(IsAdmin);");

            // Collects the role IDs linked to the current user through
            // ProjectUserRole.ProjectUserID.
            database.Execute(@" insert into temp.tempRoles 
                            SELECT Role.ID FROM ProjectUserRole 
                            LEFT JOIN Role on ProjectUserRole.RoleID = Role.ID 
                            where ProjectUserRole.ProjectUserID = ? ; ", currentUser);

            database.Execute(@" insert into temp.VariableTable 
                                select IsSystemAdministrator from ProjectUser 
                                where ProjectUser.ID = ? ;  ", currentUser);

            // GROUP BY Record.ID folds the LEFT JOIN rows, one per WorkflowRole of the record's
            // workflow, into one row per record. Each row scores 1 if the user is a system
            // administrator or holds that row's role, and CanDuplicate is 1 when the sum is at
            // least 1. Example: the workflow has roles 3 and 5, and a non-admin user holds role 5,
            // so the rows score 0 and 1, the sum is 1 and CanDuplicate is 1. A workflow with no
            // roles gives one row with a null RoleID, which scores 0 unless the user is an admin.
            var borderOfQuery = database.Query<PinViewModel>(@"
                        SELECT 
		                        PlanLink.ID AS PinID, 
		                        PlanLink.RecordID AS RecordID, 
		                        PlanLink.XLocation AS XLocation, 
		                        PlanLink.YLocation AS YLocation, 
		                        1 AS Visible, 
		                        RecordDefinition.Color AS DisplayColour, 
		                        RecordDefinition.Icon AS DisplayIcon, 
		                        case when SUM ((SELECT case when (SELECT * FROM temp.VariableTable) = 1 then 1  
			                                    when (SELECT 1 from temp.tempRoles where temp.tempRoles.RoleID = WorkflowRole.RoleID) = 1 then 1 
				                                    else 0 
		                        end)) >= 1 then 1 else 0 end as CanDuplicate 


                        FROM PlanLink 

                        JOIN Record ON Record.ID = PlanLink.RecordID 
                        JOIN RecordDefinition ON RecordDefinition.ID = Record.RecordDefinitionID 
                        JOIN WorkflowVersion on Record.WorkflowVersionID = WorkflowVersion.ID 
                        JOIN Workflow on WorkflowVersion.WorkflowID = Workflow.ID 
                        LEFT JOIN WorkflowRole on Workflow.ID = WorkflowRole.WorkflowID 

                        WHERE PlanLink.PlanID = ?   
                        AND  
		                        ( 
                                        PlanLink.RecordID IN (SELECT OpenRecords.ID FROM OpenRecords) 
                                        AND 
                                        PlanLink.RecordID IN (SELECT RecordRoles.ID FROM RecordRoles) 
		                        ) 
                        GROUP BY Record.ID; ", planID);

            // Dropping both tables leaves the temp schema empty, so the next call can create them
            // again.
            database.Execute(@"drop table temp.tempRoles;");

            database.Execute(@" drop table temp.VariableTable; ");

            return borderOfQuery;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates it. The input is read
        /// into a list once, because it is walked twice: once for the IDs and once for the output.
        /// </summary>
        public IEnumerable<DetailedPinViewModel> GetDetailedPins(IEnumerable<PinViewModel> pins)
        {
            var pinList = pins as IList<PinViewModel> ?? pins.ToList();

            // An empty input ends the sequence before any record lookup is made.
            if (!pinList.Any())
            {
                yield break;
            }

            var recordIDs = pinList.Select(pin => pin.RecordID);

            // Fetches the records for every pin in a single call instead of once per pin.
            var recordModels = _recordService.GetRecordViewModels(new RecordSearchOptions { IDs = recordIDs });

            // ToDictionary throws if two returned records share an ObjectID, so the record IDs
            // must be unique.
            var viewModels = recordModels.ToDictionary(record => record.ObjectID);

            foreach (var pin in pinList)
            {
                // Pins whose record was not returned are dropped silently, so the output can be
                // shorter than the input.
                if (!viewModels.ContainsKey(pin.RecordID))
                {
                    continue;
                }

                var record = viewModels[pin.RecordID];

                var detailed = new DetailedPinViewModel
                {
                    PinID = pin.PinID,
                    DisplayColour = pin.DisplayColour,
                    DisplayIcon = pin.DisplayIcon,
                    YLocation = pin.YLocation,
                    XLocation = pin.XLocation,
                    RecordID = pin.RecordID,
                    CanDuplicate = pin.CanDuplicate,
                    RecordViewModel = @record
                };

                yield return detailed;
            }
        }

        /// <summary>
        /// Returns null when no open record with this ID is linked to a plan. Otherwise it wraps
        /// the single pin in an array so that it can reuse GetDetailedPins.
        /// </summary>
        public DetailedPinViewModel GetDetailedPinForRecordID(int recordID)
        {
            var pin = GetBasicPin(recordID);

            if (pin == null)
            {
                return null;
            }

            return GetDetailedPins(new[] { pin }).FirstOrDefault();
        }

        /// <summary>
        /// Joins the string values of every option group value mapped to the hotspot. Example:
        /// values "A" and "B" give "A, B". A hotspot with no mappings gives an empty string.
        /// </summary>
        public string GetHotspotTitle(int hotspotID)
        {
            var optionGroupValues = _dataContext.UserDatabaseConnection.Query<OptionGroupValue>(@"
                                                        SELECT OptionGroupValue.*
                                                        FROM PlanHotspot
                                                        JOIN HotspotOptionGroupValueMapping ON HotspotOptionGroupValueMapping.PlanHotspotID = PlanHotspot.ID
                                                        JOIN OptionGroupValue ON OptionGroupValue.ID = HotspotOptionGroupValueMapping.OptionGroupValueID
                                                        WHERE PlanHotspot.ID = ?
                                                    ", hotspotID);

            return string.Join(", ", optionGroupValues.Select(val => val.StringValue));
        }

        /// <summary>
        /// Despite the parameter name, it matches on OptionGroupValueID. A plan is returned once
        /// for each of its matching hotspots, so the same plan ID can appear more than once.
        /// </summary>
        public IEnumerable<PlanIDs> GetPlansByOptionGroupValue(int optionGroupID)
        {
            var query =
                @"SELECT PlanID From HotspotOptionGroupValueMapping
                             JOIN PlanHotspot On PlanHotspot.ID = HotspotOptionGroupValueMapping.PlanHotspotID
                             WHERE HotspotOptionGroupValueMapping.OptionGroupValueID = ?";

            return _dataContext.UserDatabaseConnection.Query<PlanIDs>(query, optionGroupID);
        }

        /// <summary>
        /// Unlike GetBasicPinsForPlan, this filters only through OpenRecords, not RecordRoles, and
        /// selects no CanDuplicate, so that property keeps its default. If the record is linked on
        /// several plans, only the first row is used.
        /// </summary>
        private PinViewModel GetBasicPin(int recordID)
        {
            return _dataContext.UserDatabaseConnection.Query<PinViewModel>(@"
                                        SELECT
                                                PlanLink.ID AS PinID,
                                                PlanLink.RecordID AS RecordID,
                                                PlanLink.XLocation AS XLocation,
                                                PlanLink.YLocation AS YLocation,
                                                1 AS Visible,
                                                RecordDefinition.Color AS DisplayColour,
                                                RecordDefinition.Icon AS DisplayIcon

                                        FROM PlanLink

                                        JOIN Record ON Record.ID = PlanLink.RecordID
                                        JOIN RecordDefinition ON RecordDefinition.ID = Record.RecordDefinitionID
                                        JOIN OpenRecords ON Record.ID = OpenRecords.ID

                                        WHERE PlanLink.RecordID = ?", recordID).FirstOrDefault();
        }

        #endregion

        #region IPlanService Members

        /// <summary>
        /// Composes the two steps. The result stays lazy until enumerated, like GetDetailedPins.
        /// </summary>
        public IEnumerable<DetailedPinViewModel> GetDetailedPinsForPlanID(int planID)
        {
            var pins = GetBasicPinsForPlan(planID);

            return GetDetailedPins(pins);
        }

        #endregion

        #region Private

        /// <summary>
        /// The LEFT JOIN yields one row per path point, and a hotspot with no points yields a
        /// single row with no point data. Rows are grouped by HotspotID into one view model each,
        /// and points are added in row order without being sorted by SortOrder.
        /// </summary>
        private void FillPlanWithHotspots(PlanViewModel plan)
        {
            var query = @"
                            SELECT
                                        PlanHotspot.ID AS HotspotID,
                                        PlanHotSpotPathPoint.ID AS ID,
                                        PlanHotSpotPathPoint.XLocation AS XLocation,
                                        PlanHotSpotPathPoint.YLocation AS YLocation,
                                        PlanHotSpotPathPoint.SortOrder AS SortOrder
                            FROM
                                        PlanHotspot
                                        LEFT JOIN PlanHotSpotPathPoint ON PlanHotSpotPathPoint.PlanHotSpotID = PlanHotspot.ID

                            WHERE
                                        PlanHotspot.PlanID = ?
                            ";

            var pathPointInformation = _dataContext.UserDatabaseConnection.Query<HotspotPathPointInformation>(query, plan.ObjectID);

            var dictionary = new Dictionary<int, PlanHotspotViewModel>();

            foreach (var info in pathPointInformation)
            {
                if (dictionary.ContainsKey(info.HotspotID))
                {
                    dictionary[info.HotspotID].Points.Add(new PlanHotspotPathPointViewModel
                    {
                        ID = info.ID,
                        PlanHotspotID = info.HotspotID,
                        YLocation = info.YLocation,
                        XLocation = info.XLocation,
                        SortOrder = info.SortOrder
                    });
                }
                else
                {
                    var hotspotViewModel = new PlanHotspotViewModel
                    {
                        ID = info.HotspotID,
                        PlanID = plan.ObjectID,
                        Points = new List<PlanHotspotPathPointViewModel>()
                    };

                    // A first row with point ID 0 stands for a hotspot without points. The hotspot
                    // is still created, but it gets no point.
                    if (info.ID != 0)
                    {
                        hotspotViewModel.Points.Add(new PlanHotspotPathPointViewModel
                        {
                            ID = info.ID,
                            PlanHotspotID = info.HotspotID,
                            YLocation = info.YLocation,
                            XLocation = info.XLocation,
                            SortOrder = info.SortOrder
                        });
                    }

                    dictionary.Add(hotspotViewModel.ID, hotspotViewModel);
                }
            }

            plan.Hotspots = new ObservableCollection<PlanHotspotViewModel>(dictionary.Values);
        }

        #endregion

        /// <summary>
        /// PinCount counts distinct links whose record is in both OpenRecords and RecordRoles. The
        /// per-user CanBeViewed check runs in memory on each row, and only when the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<PlanListItemViewModel> GetAllPlanListItemsViewModels()
        {
            const string query = @"SELECT
                                            Plan.ID AS ObjectID,
                                            Plan.Name AS Name,
                                            Plan.StorageKey AS StorageKey,
                                            (SELECT COUNT(*) FROM PlanHotspot WHERE PlanHotspot.PlanID = Plan.ID) AS HotspotCount,
                                            (
                                                SELECT COUNT(DISTINCT PlanLink.ID) 
                                                FROM PlanLink 
                                                JOIN OpenRecords ON PlanLink.RecordID = OpenRecords.ID
                                                JOIN RecordRoles ON PlanLink.RecordID = RecordRoles.ID
                                                WHERE PlanLink.PlanID = Plan.ID
                                            ) AS PinCount,
                                            1 AS Type

                                FROM
                                            Plan

                                WHERE
                                            Plan.ProjectID = ?

                                ORDER BY Name
                            ";

            return _dataContext.UserDatabaseConnection.Query<PlanListItemViewModel>(query, _sessionContext.CurrentProject.ID).Where(x => _planUserRepository.CanBeViewed(_sessionContext.CurrentUser.ID, x.ObjectID));
        }

        /// <summary>
        /// The IDs are joined into the IN list. Example: 3 and 7 give "IN (3, 7)". Unlike
        /// GetAllPlanListItemsViewModels, this selects no StorageKey and applies no CanBeViewed
        /// check.
        /// </summary>
        public IEnumerable<PlanListItemViewModel> GetAllPlanListItemsByIds(IEnumerable<int> listPlansIds)
        {
            var values = string.Join(", ", listPlansIds);
            var query = @"SELECT
                                            Plan.ID AS ObjectID,
                                            Plan.Name AS Name,
                                            (SELECT COUNT(*) FROM PlanHotspot WHERE PlanHotspot.PlanID = Plan.ID) AS HotspotCount,
                                            (
                                                SELECT COUNT(DISTINCT PlanLink.ID) 
                                                FROM PlanLink 
                                                JOIN OpenRecords ON PlanLink.RecordID = OpenRecords.ID
                                                JOIN RecordRoles ON PlanLink.RecordID = RecordRoles.ID
                                                WHERE PlanLink.PlanID = Plan.ID
                                            ) AS PinCount, 1 AS Type

                                FROM
                                            Plan

                                WHERE Plan.ProjectID = ? AND ObjectID IN (" + values + ")ORDER BY Name";


            return _dataContext.UserDatabaseConnection.Query<PlanListItemViewModel>(query, _sessionContext.CurrentProject.ID);
        }

        /// <summary>
        /// Counts plans across the whole plan repository, with no project filter, that have any
        /// hotspot mapped to the option group value with this ID.
        /// </summary>
        public int GetPlansByOptionGroupValueCount(int optionGroupValueId)
        {
            var optionGroup = _optionGroupValueRepository.All.FirstOrDefault(x => x.ID == optionGroupValueId);

            return _planRepository.All.Count(x => x.Hotspots.Any(z => z.OptionGroupValueMappings.Any(y => y.OptionGroupValueID == optionGroup.ID)));
        }

        /// <summary>
        /// Returns an empty list when the plan has no hotspots. Otherwise it returns a deferred
        /// filter over the plan's hotspots.
        /// </summary>
        public IEnumerable<int> GetHotspotsIdsWithOptionGroupValueForPlan(int optionGroupValueId, int planId)
        {
            var hotspots = _planRepository.Get(planId).Hotspots;

            if (hotspots == null || !hotspots.Any())
            {
                return new List<int>();
            }

            return hotspots.Where(
                x => x.OptionGroupValueMappings.Any(y => y.OptionGroupValueID == optionGroupValueId)
                ).Select(x => x.ID);
        }

        /// <summary>
        /// Plans in the current project that the current user can view, ordered by SyncID. The
        /// group counts below use this list, so plans the user cannot see are never counted.
        /// </summary>
        private IEnumerable<Plan> GetPlanList()
        {
            return _planRepository.All.Where(x => x.ProjectID == _sessionContext.CurrentProject.ID && _planUserRepository.CanBeViewed(_sessionContext.CurrentUser.ID, x.ID)).OrderBy(x => x.SyncID);
        }

        private List<PlanGroup> GetPlanGroups()
        {
            return _planGroupRepository.All.Where(x => x.ProjectID == _sessionContext.CurrentProject.ID).ToList();
        }

        /// <summary>
        /// Root groups are those with no Parent. PlanCount adds the direct plans to the direct
        /// child groups, without descending further. Example: a root group with 2 plans and 1
        /// subgroup shows 3.
        /// </summary>
        public IEnumerable<PlanGroupItemViewModel> GetAllPlanGroups()
        {
            var rootGroups = new List<PlanGroupItemViewModel>();

            var allPlanGroups = GetPlanGroups();
            var allPlans = GetPlanList().ToList();

            foreach (var planGroup in allPlanGroups.Where(x => x.Parent == null))
            {
                var planCount = allPlans.Count(x => x.PlanGroupID == planGroup.ID);

                var planGroupChildrenCount = allPlanGroups.Count(x => x.ParentId == planGroup.ID);

                rootGroups.Add(new PlanGroupItemViewModel
                {
                    Name = planGroup.Name,
                    PlanCount = planCount + planGroupChildrenCount,
                    ObjectID = planGroup.ID
                });
            }

            BuildUnAssignedPlanGroup(rootGroups, allPlans);

            // Named groups sort as true and so come before the unassigned entry. The stable sort
            // keeps the named groups in repository order.
            return rootGroups.OrderByDescending(g => g.Name != _unassignedGroupName);
        }

        /// <summary>
        /// A PlanGroupID of 0 means the plan belongs to no group. The entry is added only when at
        /// least one such plan exists, and it gets ObjectID 0 so that GetPlansFromGroup(0) lists
        /// those plans.
        /// </summary>
        private void BuildUnAssignedPlanGroup(IList<PlanGroupItemViewModel> rootGroups, IEnumerable<Plan> allPlans)
        {
            var plansNotAssignedToGroup = allPlans.Where(x => x.PlanGroupID == 0).ToList();

            if (plansNotAssignedToGroup.Any())
            {
                rootGroups.Add(new PlanGroupItemViewModel
                {
                    Name = _unassignedGroupName,
                    PlanCount = plansNotAssignedToGroup.Count,
                    ObjectID = 0
                });
            }
        }

        /// <summary>
        /// Lists the group's own plans as Plan items, then appends its child groups as Group items.
        /// ID 0 means the unassigned plans, which have no child groups, so AddChildren is skipped.
        /// </summary>
        public IEnumerable<PlanListItemViewModel> GetPlansFromGroup(int id)
        {
            var listItemViewModels = new List<PlanListItemViewModel>();

            var plans = _planRepository.All.Where(x => x.PlanGroupID == id && x.ProjectID == _sessionContext.CurrentProject.ID && _planUserRepository.CanBeViewed(_sessionContext.CurrentUser.ID, x.ID)).OrderBy(x => x.SyncID).ToList();

            // These counts are direct counts for each plan. Child group entries instead get totals
            // over their whole subtree from CountByPredicate.
            listItemViewModels.AddRange(plans.Select(x => new PlanListItemViewModel
            {
                ObjectID = x.ID,
                Name = x.Name,
                PinCount = x.Pins.Count(),
                HotspotCount = x.Hotspots.Count(),
                StorageKey = x.StorageKey,
                Type = PlanListItemType.Plan
            }));

            if (id != 0)
            {
                AddChildren(listItemViewModels, id);
            }
            return listItemViewModels;
        }

        /// <summary>
        /// Loads the viewable plans and all project groups once, then reuses those lists for every
        /// child group's recursive counts.
        /// </summary>
        private void AddChildren(List<PlanListItemViewModel> items, int parentId)
        {
            var listGroups = _planGroupRepository.All.Where(x => x.ProjectID == _sessionContext.CurrentProject.ID && x.ParentId == parentId).ToList();

            if (listGroups.Any())
            {
                var allPlans = GetPlanList().ToList();

                var allGroupPlans = GetPlanGroups().ToList();

                items.AddRange(
                    listGroups.Select(
                        x => new PlanListItemViewModel
                        {
                            ObjectID = x.ID,
                            Name = x.Name,
                            PinCount = CountByPredicate(allPlans, allGroupPlans, x.ID, y => y.Pins),
                            HotspotCount = CountByPredicate(allPlans, allGroupPlans, x.ID, y => y.Hotspots),
                            Type = PlanListItemType.Group
                        }));
            }
        }

        /// <summary>
        /// Adds up the selected collection over the group's own plans and then, recursively, over
        /// every descendant group. Example: group 1 has a plan with 4 pins, and its child group 2
        /// has a plan with 3 pins, so the pin count for group 1 is 7.
        /// </summary>
        private int CountByPredicate<T>(List<Plan> allPlans, List<PlanGroup> allPlanGroups, int groupId, Func<Plan, IEnumerable<T>> predicate)
        {
            var count = 0;

            count += allPlans.Where(x => x.PlanGroupID == groupId).SelectMany(predicate).Count();

            var childrenGroups = allPlanGroups.Where(x => x.ParentId == groupId).ToList();

            if (childrenGroups.Any())
            {
                foreach (var childrenGroup in childrenGroups)
                {
                    count += CountByPredicate(allPlans, allPlanGroups, childrenGroup.ID, predicate);
                }
            }

            return count;
        }

        /// <summary>
        /// Maps a synced option group value ID to the local ID. Returns null when no value has that
        /// SyncID.
        /// </summary>
        public int? GetOptionGroupValueIdFromSyncedId(int syncedOptionGroupValueId)
        {
            var optionalGroupValue = _optionGroupValueRepository.All.FirstOrDefault(x => x.SyncID == syncedOptionGroupValueId);

            if(optionalGroupValue != null)
            {
                return optionalGroupValue.ID;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Zoom positions are kept per plan in the session context, not in the database.
        /// </summary>
        public ZoomCoordinates GetLastZoomCoordinates(int planID)
        {
            return _sessionContext.GetZoomCoordinatesForPlan(planID);
        }

        public void SetLastZoomCoordinates(int planID, ZoomCoordinates coordinates)
        {
            _sessionContext.SetZoomCoordinatesForPlan(planID, coordinates);
        }
        
        /// <summary>
        /// Row shape for the hotspot query in FillPlanWithHotspots. The property names match the
        /// column aliases there, and the query mapper sets them by name.
        /// </summary>
        private class HotspotPathPointInformation
        {
            [UsedImplicitly]
            public int ID
            {
                get;
                set;
            }

            [UsedImplicitly]
            public int HotspotID
            {
                get;
                set;
            }

            [UsedImplicitly]
            public double XLocation
            {
                get;
                set;
            }

            [UsedImplicitly]
            public double YLocation
            {
                get;
                set;
            }
            [UsedImplicitly]
            public int SortOrder
            {
                get;
                set;
            }
        }

    }
}
