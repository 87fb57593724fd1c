/*
 * Checks a filled-in form and returns user-facing error messages, with an empty list when the form
 * passes. ValidateForm runs four checks in a fixed order. Messages therefore come out as missing
 * required fields, then invalid field values, then a missing attachment, then an out-of-range
 * completion percentage. Field checks go through WorkflowFormFieldValidation, and the completion
 * check reads every completion definition from a repository.
 */
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.Extensions;

namespace zallaLia.Mobile.Core.Services
{
    public class WorkflowValidationService : IWorkflowValidationService
    {
        private readonly WorkflowFormFieldValidation _workflowFormFieldValidation;
        private readonly IRepository<RecordDefinitionCompletionInformation> _recordDefinitionComplitionRepo;

        public WorkflowValidationService()
        {
            _workflowFormFieldValidation = new WorkflowFormFieldValidation();
            // The repository is resolved from the Mvx container at construction, so it must be
            // registered before this service is created.
            _recordDefinitionComplitionRepo = Mvx.Resolve<IRepository<RecordDefinitionCompletionInformation>>();
        }

        public IEnumerable<string> ValidateForm(FormViewModel form)
        {
            var result = ValidateEmptyInput(form).Select(field => "Field '" + field.Name + "' is required.").ToList();
            result.AddRange(ValidateInvalidInput(form).Select(field => "Field '" + field.Name + "' is invalid: " + _workflowFormFieldValidation.ErrorMessageForField(field)));
            result.AddRange(ValidateForHavingAttachment(form));
            result.AddRange(ValidateForCarryOverComplitionField(form));
            return result;
        }

        private IEnumerable<string> ValidateForHavingAttachment(FormViewModel form)
        {
            // A single image, video or document is enough to meet the requirement.
            if (form.RequireAttachment && !(form.Images.Any() || form.Videos.Any() || form.Documents.Any()))
            {
                return new List<string>
                {
                   "This record require an attachment"
                };
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Only fields whose RecordFieldDefinitionID matches some CompletionFieldID are checked.
        /// The first value above 100 returns one message at once, so at most one such error is
        /// reported. Values of 100 or less, negative values and null all pass.
        /// </summary>
        private IEnumerable<string> ValidateForCarryOverComplitionField(FormViewModel form)
        {
            var completionFields =
                form.Sections.SelectMany(model => model.Fields).ToList();
            var recordDefinitionCompletionInformation = _recordDefinitionComplitionRepo.All.ToList();
            foreach (var field in completionFields)
            {
                if (recordDefinitionCompletionInformation
                    .FirstOrDefault(r => r.CompletionFieldID == field.RecordFieldDefinitionID) != null)
                {
                    if (field.IntegerValue != null && field.IntegerValue > 100)
                    {
                        return new List<string>
                        {
                            "{0}%".With(field.IntegerValue)+" is not a valid percentage"
                        };
                    }
                }
            }

            return Enumerable.Empty<string>();
        }

        private IEnumerable<FormFieldViewModel> ValidateInvalidInput(FormViewModel form)
        {
            // ToList materializes the fields, but the Where filter runs lazily when ValidateForm
            // enumerates the result.
            return form.Sections.SelectMany(model => model.Fields).ToList().Where(model => ! _workflowFormFieldValidation.IsFieldLogicValid(model));
        }

        private IEnumerable<FormFieldViewModel> ValidateEmptyInput(FormViewModel form)
        {
            // Only fields flagged IsRequired are tested for being filled.
            return
                form.Sections.SelectMany(
                    model => model.Fields.Where(viewModel => viewModel.IsRequired)).ToList()
                    .Where(model => !_workflowFormFieldValidation.IsRequiredFieldFilled(model));
        }
    }
}
