/*
 * Wraps PlanGroupViewModel with view lifecycle logging and a way to close itself. Each lifecycle
 * method logs one Info event in the "System" category. The group loading and refresh logic come
 * unchanged from the base class.
 */
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{

    public class PlanGroupListViewModel : PlanGroupViewModel
    {
        /// <summary>
        /// The base class keeps its service fields private, so this class holds its own references.
        /// </summary>
        private readonly IPlanService _planService;
        private readonly IAppLoggerService _appLoggerService;

        public PlanGroupListViewModel(IPlanService planService, IAppLoggerService appLoggerService) : base(planService, appLoggerService)
        {
            _planService = planService;
            _appLoggerService = appLoggerService;
            
        }


        public void OnViewDidLoad()
        {
            // The null-conditional call skips logging when no logger was injected.
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Plan Group List View - Loaded", LoggerLevel.Info, "System");
        }

        public void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Plan Group List View - Show", LoggerLevel.Info, "System");
        }

        public void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Plan Group List View - Hide", LoggerLevel.Info, "System");
        }

		public void GoBack()
		{
			// Asks MvvmCross to close this view model.
			Close(this);
		}
	}
}
