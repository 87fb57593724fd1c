using zallaLia.Mobile.Core.UI;

namespace zallaLia.Mobile.Core.ViewModels.Workflows
{
	public abstract partial class WorkflowViewModel
	{
		/// <summary>
		/// Asks before abandoning the workflow; only a confirmation runs CancelWorkflow.
		/// </summary>
		private void ConfirmCancel()
		{
			AlertDispatcher.DisplayPrompt(new Prompt
			{
				Message = "Cancel this workflow? Changes not saved yet will be lost.",
				Type = PromptType.Confirm,
				SubmittedAction = result => CancelWorkflow.Execute(null)
			});
		}
	}
}
