/*
 * Fills a FormViewModel from a workflow form, given either by ID or as an object, or from a saved
 * record. It also converts workflows into view models and checks whether a user's role IDs allow
 * starting a form field workflow.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Mappers
{
    public interface IWorkflowMapper
    {
        void Map(int workflowFormID, FormViewModel viewModel);
        void Map(WorkflowForm form, FormViewModel viewModel);
        void Map(Record record, FormViewModel viewModel);
        IEnumerable<WorkflowViewModel> MapFrom(IEnumerable<Workflow> workflows);
        bool UserCanStartWorkflow(FormFieldWorkflow workflow, List<int> userRoles);
    }
}
