/*
 * Lists the form-field workflows that the workflow service reports as available, loaded once at
 * construction. Selecting an entry runs that workflow's own tap command. The lifecycle hooks only
 * log events, and only when a logger was given.
 */
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.ViewModels.Forms;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;

namespace zallaLia.Mobile.Core.ViewModels.Workflows
{
    public class FormFieldWorkflowsViewModel : ViewModel
    {
        public ObservableCollection<Forms.WorkflowViewModel> AvailableWorkflows { get; set; }

        MvxCommand<Forms.WorkflowViewModel> _itemSelectedCommand;
        private readonly IAppLoggerService _appLoggerService;
        public ICommand ItemSelectedCommand
        {
            get
            {
                // Created on first read and reused afterwards, so bound views share one command.
                _itemSelectedCommand = _itemSelectedCommand ?? new MvxCommand<Forms.WorkflowViewModel>(DoSelectItem);
                return _itemSelectedCommand;
            }
        }

        public FormFieldWorkflowsViewModel(IWorkflowService workflowService, IAppLoggerService appLoggerService)
        {
            // This is a snapshot taken at construction, and later changes in the service are not
            // reflected.
            AvailableWorkflows = new ObservableCollection<Forms.WorkflowViewModel>(workflowService.GetAvailableFormFieldWorkflows());
            _appLoggerService = appLoggerService;
        }

        public override void OnViewDidLoad()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Form Field Workflow View - Loaded", LoggerLevel.Info, "System");
        }

        public override void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Form Field Workflow View - Show", LoggerLevel.Info, "System");
        }

        public override void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Form Field Workflow View - Hide", LoggerLevel.Info, "System");
        }

        private void DoSelectItem(Forms.WorkflowViewModel item)
        {
            // The item must not be null. What follows is up to its ItemTappedCommand, called with
            // a null parameter.
            item.ItemTappedCommand.Execute(null);
        }

        public void Close()
        {
            Close(this);
        }
    }
}
