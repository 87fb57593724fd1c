/*
 * Workflow repository that also fetches a node, a form or a form field by ID, and the workflows
 * for a form field.
 */
using zallaLia.Mobile.Core.Data.Workflows;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Repositories
{
	public interface IWorkflowRepository : IRepository<Workflow>
	{
		WorkflowNode GetWorkflowNode(int nodeID);

		WorkflowForm GetWorkflowForm(int workflowFormID);

		IEnumerable<FormFieldWorkflow> GetWorkflowsForForm(int workflowFormFieldID);

		WorkflowFormField GetWorkflowFormField(int workflowFormFieldID);
	}
}
