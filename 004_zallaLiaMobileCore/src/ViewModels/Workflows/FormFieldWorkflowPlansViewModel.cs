/*
 * Lists plan groups and plans so a form-field workflow can start from a plan. Both collections are
 * filled once in the constructor from the plan service, so they reflect what the service held at
 * that moment. Selecting a plan hands off to the item's own tap command. StartWithoutPlan opens
 * the plain workflow list instead. The lifecycle hooks only log events, and only when a logger was
 * given.
 */
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.ViewModels.Plans;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;

namespace zallaLia.Mobile.Core.ViewModels.Workflows
{
    public class FormFieldWorkflowPlansViewModel : ViewModel
    {
        public ObservableCollection<PlanGroupItemViewModel> PlanGroups { get; set; }

        public ObservableCollection<PlanListItemViewModel> Plans { get; set; }
        private readonly IAppLoggerService _appLoggerService;

        MvxCommand<PlanListItemViewModel> _itemSelectedCommand;
        public ICommand ItemSelectedCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same command
                // instance.
                _itemSelectedCommand = _itemSelectedCommand ?? new MvxCommand<PlanListItemViewModel>(DoSelectItem);
                return _itemSelectedCommand;
            }
        }

        private void DoSelectItem(PlanListItemViewModel item)
        {
            // The item must not be null. Its own command, called with a null parameter, decides
            // what happens next.
            item.ListItemTappedCommand.Execute(null);
        }

        MvxCommand _startWithoutPlanCommand;
        public ICommand StartWithoutPlan
        {
            get
            {
                // Also created lazily and reused. It only navigates to
                // FormFieldWorkflowsViewModel.
                _startWithoutPlanCommand = _startWithoutPlanCommand ?? new MvxCommand(ShowWorkflowSelector);
                return _startWithoutPlanCommand;
            }
        }

        public FormFieldWorkflowPlansViewModel(IPlanService planService, IAppLoggerService appLoggerService)
        {
            // These are snapshots. Plans added to the service later will not appear unless these
            // collections are changed.
            PlanGroups = new ObservableCollection<PlanGroupItemViewModel>(
                planService.GetAllPlanGroups());

            Plans = new ObservableCollection<PlanListItemViewModel>(
                planService.GetAllPlanListItemsViewModels());
            _appLoggerService = appLoggerService;
        }

        public override void OnViewDidLoad()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Form Field Workflow Plans View - Loaded", LoggerLevel.Info, "System");
        }

        public override void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Form Field Workflow Plans View - Show", LoggerLevel.Info, "System");
        }

        public override void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Form Field Workflow Plans View - Hide", LoggerLevel.Info, "System");
        }

        private void ShowWorkflowSelector()
        {
            ShowViewModel<FormFieldWorkflowsViewModel>();
        }

        public void Close()
        {
            // Passes this instance to the base Close, which closes this view model.
            Close(this);
        }
    }
}
