/*
 * Declares workflow navigation: listing available workflows, getting a start view model by
 * workflow ID with a record ID that defaults to 0, and resuming either from a record ID or from a
 * context stored under a string key by SetWorkflowState. Form-field workflows are started, and
 * checked for linked records, by a form field ID plus a workflow context identifier.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.Data.Plans;

namespace zallaLia.Mobile.Core.Services
{
    public interface IWorkflowService
    {
        IEnumerable<WorkflowViewModel> GetAvailableWorkflows(bool showAllWorkflow);
        void SetWorkflowState(string key, RemoteWorkflowContext context);
        IWorkflowViewModel ContinueWorkflowFromContext(string key);
        IWorkflowViewModel ContinueWorkflow(int recordId);
        IWorkflowViewModel GetStartViewModel(int workflowID, int recordID = 0);
        void TryApplyDuplication(FormViewModel form);
        void StartFormFieldWorkflow(int workflowFormFieldID, string currentWorkflowContextIdentifier);
        IEnumerable<WorkflowViewModel> GetAvailableFormFieldWorkflows();
        bool LinkedRecordsExistForFormField(int workflowFormFieldID, string workflowContextIdentifier);
        void TryEditRecord(FormViewModel form);
    }

}
