/*
 * Exposes for binding the workflows that the workflow service reports as available, loaded once at
 * construction with the argument true.
 */
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class NewRecordViewModel : ViewModel
    {
        public NewRecordViewModel(IWorkflowService workflowService)
        {
            Workflows =
                new ObservableCollection<WorkflowViewModel>(
                    workflowService.GetAvailableWorkflows(true));
        }

        public ObservableCollection<WorkflowViewModel> Workflows { get; set; }
    }
}
