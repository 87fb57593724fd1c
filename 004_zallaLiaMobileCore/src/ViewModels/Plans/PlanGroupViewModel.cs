/*
 * Lists plan groups and can tag each group row with a pin record. The constructor loads every
 * group at once. InitFromBundle stores the bundle, and when it holds a pin record it reloads the
 * groups and copies the pin IDs onto each row. The rows then forward those IDs when tapped.
 * RefreshViewModel reuses the stored bundle.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.Helpers;
using System;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{
    public class PlanGroupViewModel : MvxViewModel
    {
        private readonly IPlanService _planService;
        private readonly IAppLoggerService _appLoggerService;

	    /// <summary>
	    /// Kept so RefreshViewModel can replay the same navigation parameters; null until
	    /// InitFromBundle runs.
	    /// </summary>
	    private IMvxBundle parameters;

        public ObservableCollection<PlanGroupItemViewModel> PlanGroups { get; set; }
        public int PinRecordID { get; set; }
        public int PinRecordDefinitionID { get; set; }

        public PlanGroupViewModel(IPlanService planService, IAppLoggerService appLoggerService)
        {
            _planService = planService;
            _appLoggerService = appLoggerService;
            // Loading here means the list is full even when no bundle carries a pin record.
            PlanGroups = new ObservableCollection<PlanGroupItemViewModel>(_planService.GetAllPlanGroups());
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
	        this.parameters = parameters;

            // Resets the IDs to 0 first, so without a pin key every group row later forwards 0.
            PinRecordID = 0;
            PinRecordDefinitionID = 0;
            if (parameters.Data.ContainsKey(ViewModelLocator.PinRecordID))
            {
                PinRecordID = Convert.ToInt32(parameters.Data[ViewModelLocator.PinRecordID]);
                // Expects the definition key whenever the record key is present, since the
                // dictionary indexer is used without a check.
                PinRecordDefinitionID = Convert.ToInt32(parameters.Data[ViewModelLocator.PinRecordDefinitionID]);

                GetPlansForPinRecordId();
            }
	    }

        private void GetPlansForPinRecordId()
        {
            // Reloads the full set so the pin IDs are stamped onto the current items only.
            PlanGroups.Clear();
            PlanGroups.AddRange(_planService.GetAllPlanGroups());
            PlanGroups?.ForEach(x =>
            {
                x.PinRecordID = PinRecordID;
                x.PinRecordDefinitionID = PinRecordDefinitionID;
            });
        }

        /// <summary>
        /// Replays the stored bundle when it carries a pin record, so the pin filter survives a refresh;
        /// otherwise loads every group.
        /// </summary>
        public void RefreshViewModel()
        {
            PlanGroups.Clear();
            if (parameters != null && parameters.Data.ContainsKey(ViewModelLocator.PinRecordID))
                InitFromBundle(parameters);
            else
                PlanGroups.AddRange(_planService.GetAllPlanGroups());
        }
    }
}
