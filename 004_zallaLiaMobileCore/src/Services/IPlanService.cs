/*
 * Serves plan screens: it stores and reads the last zoom coordinates per plan, builds plan list,
 * group and detail view models, and turns pins into basic or detailed pin view models. It also
 * links plans, hotspots and records to option group values.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Core.Services
{
    public interface IPlanService
    {
        void SetLastZoomCoordinates(int planID, ZoomCoordinates coordinates);

        ZoomCoordinates GetLastZoomCoordinates(int planID);

        IEnumerable<PlanListItemViewModel> GetAllPlanListItemsViewModels();

        /// <summary>
        /// optionGroupValueId defaults to 0 for callers that have no option group value to pass.
        /// </summary>
        PlanViewModel GetPlanViewModel(int id, int optionGroupValueId = 0);

        IEnumerable<DetailedPinViewModel> GetDetailedPinsForPlanID(int planID);

        IEnumerable<PinViewModel> GetBasicPinsForPlan(int planID);

        IEnumerable<DetailedPinViewModel> GetDetailedPins(IEnumerable<PinViewModel> pins);

        DetailedPinViewModel GetDetailedPinForRecordID(int recordID);

        string GetHotspotTitle(int hotspotID);

        IEnumerable<PlanIDs> GetPlansByOptionGroupValue(int optionGroupID);

        IEnumerable<PlanListItemViewModel> GetAllPlanListItemsByIds(IEnumerable<int> listPlansIds);

        int GetPlansByOptionGroupValueCount(int optionGroupValueId);

        /// <summary>
        /// The nullable return lets the lookup report that no local ID matches the synced one.
        /// </summary>
        int? GetOptionGroupValueIdFromSyncedId(int syncedOptionGroupValueId);

        IEnumerable<int> GetHotspotsIdsWithOptionGroupValueForPlan(int optionGroupValueId, int planId);

        IEnumerable<PlanGroupItemViewModel> GetAllPlanGroups();

        IEnumerable<PlanListItemViewModel> GetPlansFromGroup(int id);
    }
}
