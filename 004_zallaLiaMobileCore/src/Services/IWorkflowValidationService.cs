/*
 * Declares form validation that returns a sequence of strings for a form view model, not a single
 * pass or fail flag.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Services
{
    public interface IWorkflowValidationService
    {
        IEnumerable<string> ValidateForm(FormViewModel form);
    }
}
