/*
 * Fills an observable list from the workflow service's available workflows when constructed. When
 * the navigation bundle carries a QR-code option group value ID, it copies that ID onto every
 * listed workflow.
 */
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels.Forms;
using System;
using System.Collections.ObjectModel;

namespace zallaLia.Mobile.Core.ViewModels.Workflows
{
    public class WorkflowListViewModel : ViewModel
    {
        private readonly IWorkflowService _workflowService;

        public ObservableCollection<Forms.WorkflowViewModel> Workflows { get; set; }

        public WorkflowListViewModel(IWorkflowService workflowService)
        {
            _workflowService = workflowService;
            Workflows = new ObservableCollection<Forms.WorkflowViewModel>(_workflowService.GetAvailableWorkflows(false));
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
   
            if (parameters.Data.ContainsKey(ViewModelLocator.OptionGroupValueIdFromQrCode))
            {
                // Convert.ToInt32 throws if the bundle value is not numeric text, so a malformed
                // value stops initialisation here.
                int optionGroupValueIdFromQrCode = Convert.ToInt32(parameters.Data[ViewModelLocator.OptionGroupValueIdFromQrCode]);

                // Runs after the constructor has filled Workflows, so the ID goes to the entries
                // already loaded; an empty list leaves nothing to update.
                foreach (var workflow in Workflows)
                {
                    workflow.OptionGroupValueIdFromQrCode = optionGroupValueIdFromQrCode;
                }
            }
        }
    }
}
