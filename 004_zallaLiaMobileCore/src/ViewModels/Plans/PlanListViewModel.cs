/*
 * Lists plans, either all of them or those of one plan group or one option group value, chosen by
 * the navigation bundle. The constructor loads every plan. InitFromBundle then replaces that list
 * when a filter key is present. After the filter step, a pin record key copies the pin IDs onto
 * whatever plans are loaded. RefreshViewModel reloads every plan and replays the stored bundle, so
 * the same filter and pin IDs come back.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.Helpers;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{

    public class PlanListViewModel : MvxViewModel
    {
        private readonly IPlanService _planService;
        private readonly IAppLoggerService _appLoggerService;

        /// <summary>
        /// Static, so one value is shared by every instance.
        /// </summary>
        public static int OptionGroupValueId { get; set; }

        public int PinRecordID { get; set; }
        public int PinRecordDefinitionID { get; set; }

		/// <summary>
		/// Stored so RefreshViewModel can replay it; null until InitFromBundle runs.
		/// </summary>
		private IMvxBundle parameters;

        public ObservableCollection<PlanListItemViewModel> Plans { get; set; }

        public PlanListViewModel(IPlanService planService, IAppLoggerService appLoggerService)
        {
            _planService = planService;
            _appLoggerService = appLoggerService;

            // Without a filter key in the bundle, this full list is the one shown.
            Plans = new ObservableCollection<PlanListItemViewModel>(planService.GetAllPlanListItemsViewModels());
        }

        public void OnViewDidLoad()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Plan List View - Loaded", LoggerLevel.Info, "System");
        }

        public void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Plan List View - Show", LoggerLevel.Info, "System");
        }

        public void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Plan List View - Hide", LoggerLevel.Info, "System");
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
	        this.parameters = parameters;

            // Resets to 0 so a bundle without pin keys leaves the IDs at 0.
            PinRecordID = 0;
            PinRecordDefinitionID = 0;
            // The option group value wins over a plan group: a bundle with both keys filters by
            // option group value only.
            if (parameters.Data.ContainsKey("OptionGroupValueId"))
            {
                var optionGroupValueId = Convert.ToInt32(parameters.Data["OptionGroupValueId"]);
                GetPlansForOptionGroupValue(optionGroupValueId);
            }
            else if (parameters.Data.ContainsKey("PlanGroupID"))
            {
                var planGroupID = Convert.ToInt32(parameters.Data["PlanGroupID"]);
                GetPlansForGroup(planGroupID);

            }
            

            // Runs after the filter step, so the pin IDs land on the filtered plans, or on every
            // plan when no filter key was given.
            if (parameters.Data.ContainsKey(ViewModelLocator.PinRecordID))
            {
                PinRecordID = Convert.ToInt32(parameters.Data[ViewModelLocator.PinRecordID]);
                PinRecordDefinitionID = Convert.ToInt32(parameters?.Data[ViewModelLocator.PinRecordDefinitionID]);

                GetPlansForPinRecordId();
            }
        }

        /// <summary>
        /// Only copies the current pin IDs onto each loaded item; it fetches nothing.
        /// </summary>
        private void GetPlansForPinRecordId()
        {
            Plans?.ForEach(x =>
            {
                x.PinRecordID = PinRecordID;
                x.PinRecordDefinitionID = PinRecordDefinitionID;
            });
        }

        private void GetPlansForGroup(int id)
        {
            Plans.Clear();
            Plans.AddRange(_planService.GetPlansFromGroup(id));
        }

        public void GetPlansForOptionGroupValue(int id)
        {
            Plans.Clear();
            // Turns matching entries into plan IDs: if the service returns entries for plans 4 and
            // 9, the list loads the items for [4, 9].
            var planIDs = _planService.GetPlansByOptionGroupValue(id).Select(x => x.PlanID).ToList();
	        Plans.AddRange(_planService.GetAllPlanListItemsByIds(planIDs));
	        // Each item keeps the option group value it was filtered by.
	        foreach (var plan in Plans)
	        {
		        plan.OptionGroupValueId = id;
	        }
        }

        /// <summary>
        /// Loads every plan, then replays the stored bundle, so a group or option value filter
        /// survives and a bundle with only pin parameters keeps every plan.
        /// </summary>
        public void RefreshViewModel ()
        {
            Plans.Clear();
            Plans.AddRange(_planService.GetAllPlanListItemsViewModels());
            if (parameters != null)
                InitFromBundle(parameters);
        }

		public void GoBack()
		{
			// Asks MvvmCross to close this view model.
			Close(this);
		}

	}
}
