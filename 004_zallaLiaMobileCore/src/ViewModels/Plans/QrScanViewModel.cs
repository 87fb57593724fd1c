/*
 * Turns a scanned code value into navigation. It maps the synced ID to this project's option group
 * value, counts the plans linked to it and opens a plan, a plan list, records or workflows. The
 * boolean result tells the caller whether nothing was opened.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Services;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Workflows;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{

    public class QrScanViewModel : MvxViewModel
    {
        private readonly IPlanService _planService;
        private readonly IRecordService _recordService;

        public QrScanViewModel(IPlanService planService, IRecordService recordService)
        {
            _planService = planService;
            _recordService = recordService;
        }

        /// <summary>
        /// Returns true when nothing was opened and the platform tells the user the code is not
        /// assigned: a value this project does not have, or on Android a value with no record or
        /// plan; every other path navigates here and returns false.
        /// </summary>
        public bool ProcessOptionGroupValueId(int optionGroupValueID, bool isForAndroid)
        {
            var syncedId = _planService.GetOptionGroupValueIdFromSyncedId(optionGroupValueID);

            if (!syncedId.HasValue)
                return true;
            // The plan count picks the target: 0 looks at records, 1 opens that plan, and any
            // other count opens a filtered plan list.
            var planCount = _planService.GetPlansByOptionGroupValueCount(syncedId.Value);

            switch (planCount)
            {
                case 0:
                    var recordsIds = _recordService.GetRecordForOptionGroupValue(syncedId.Value);
                    // Reuses the sequence when it is already an array, so it is not enumerated
                    // again.
                    var recordIdsArray = recordsIds as int[] ?? recordsIds.ToArray();
                    if (recordIdsArray.Length > 1)
                    {
                        // Several records open a record list filtered by the option group value.
                        ShowViewModel<RecordListViewModel>(new Dictionary<string, string>(){{ViewModelLocator.OptinGroupValue, syncedId.Value.ToString() }});
                    }
                    else if (recordIdsArray.Length == 1)
                    {
                        // One record opens its detail view directly.
                        ShowViewModel<DetailedRecordViewModel>(new Dictionary<string, string>() { { "ObjectID", recordIdsArray[0].ToString() } });
                    }
                    else
                    {
                        // With no plan and no record, Android returns true; other platforms open
                        // the workflow list with the value from the code.
                        if (isForAndroid) return true;
                        ShowViewModel<WorkflowListViewModel>(new Dictionary<string, string>() { { ViewModelLocator.OptionGroupValueIdFromQrCode, syncedId.Value.ToString() } });
                    }
                    break;

                case 1:
                    // Only one plan is linked, so the first result is that plan.
                    var planID = _planService.GetPlansByOptionGroupValue(syncedId.Value).First().PlanID;
                    ShowViewModel<PlanViewModel>(new Dictionary<string, string>()
                        {{ViewModelLocator.ObjectID, planID.ToString()}, {"OptionGroupValueIdFromQrCode", syncedId.Value.ToString()}});
                    break;

                default:
                    // PlanListViewModel.InitFromBundle reads "OptionGroupValueId" and shows only
                    // the plans for that value.
                    ShowViewModel<PlanListViewModel>(new MvxBundle(new Dictionary<string, string>()
                        {{"OptionGroupValueId", syncedId.Value.ToString() }}));
                    break;
            }

            return false;
        }

        public void GoBack()
        {
            Close(this);
        }
    }
}
