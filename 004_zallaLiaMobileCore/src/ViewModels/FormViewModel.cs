using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.Mappers;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// A workflow form node: sections of fields plus the record's attachments. Submitting
    /// validates the form, then moves the workflow to its next node, or saves the record when the
    /// workflow ends there.
    /// </summary>
    public class FormViewModel : Workflows.WorkflowViewModel
    {
        private IEnumerable<string> _validationResult = Enumerable.Empty<string>();

        public FormViewModel()
        {
            Sections = new ObservableCollection<FormSectionViewModel>();
            PlanLinks = new List<PlanLink>();
            Images = new ObservableCollection<RecordFileViewModel>();
            Videos = new ObservableCollection<RecordFileViewModel>();
            Documents = new ObservableCollection<RecordFileViewModel>();
        }

        public ObservableCollection<FormSectionViewModel> Sections { get; set; }

        /// <summary>
        /// The local ID of the record; 0 for a record not saved yet.
        /// </summary>
        public int RecordId { get; set; }

        public bool RequireAttachment { get; set; }

        public bool DisableAttachments { get; set; }

        /// <summary>
        /// Messages of the last validation; empty when the form passed.
        /// </summary>
        public IEnumerable<string> ValidationResult
        {
            get { return _validationResult; }
            private set
            {
                _validationResult = value;
                RaisePropertyChanged(() => ValidationResult);
            }
        }

        public MvxCommand SubmitForm => new MvxCommand(() => FormValidation(false));

        /// <summary>
        /// Removes the frames stored for an existing record before the form is submitted again.
        /// The form was filled from those frames, so the new frame replaces them.
        /// </summary>
        public MvxCommand Rollback => new MvxCommand(() =>
        {
            if (RecordId == 0)
                return;
            Mvx.Resolve<IRecordRepository>().RemoveFrames(WorkflowContext.Record);
            WorkflowContext.Record.Frames = WorkflowContext.Record.Frames.Where(frame => frame.ID == 0).ToList();
        });

        /// <summary>
        /// "Rollback Changes": after confirmation the record's pending changes are dropped (a
        /// placeholder record is deleted), the workflow is abandoned and the form closes.
        /// </summary>
        public MvxCommand DisplayDeleteConfirmation => new MvxCommand(() => AlertDispatcher.DisplayPrompt(new Prompt
        {
            Message = "Roll back the changes made to this record?",
            Type = PromptType.Confirm,
            SubmittedAction = result =>
            {
                var recordService = Mvx.Resolve<IRecordService>();
                recordService.RollbackPlanLink(RecordId);
                recordService.Rollback(recordService.GetRecord(RecordId));
                WorkflowService.SetWorkflowState(WorkflowContext.UniqueIdentifier, null);
                Close();
            }
        }));

        public override void LoadFrom(WorkflowNode node, Record record)
        {
            var mapper = Mvx.Resolve<IWorkflowMapper>();
            mapper.Map(node.WorkflowFormID.GetValueOrDefault(), this);
            if (record.Fields != null)
                mapper.Map(record, this);
            if (record.RecordFiles != null)
                SetRecordFiles(record.RecordFiles);
            // The option popups offer a field's option group values, selected as the field holds them.
            foreach (var field in Sections.SelectMany(section => section.Fields).Where(field => field.OptionGroupViewModel != null))
            {
                field.OptionGroupViewModel.RefreshData();
                field.AvailableOptionValues = new ObservableCollection<OptionGroupValueViewModel>(field.OptionGroupViewModel.Values);
            }

            RecordId = record.ID;
            var definition = record.RecordDefinition;
            RequireAttachment = definition?.RequireAttachment ?? false;
            DisableAttachments = definition?.DisableAttachments ?? false;
        }

        public override RecordFrame GetFrame()
        {
            return FrameConverter.GetFrame(this);
        }

        /// <summary>
        /// Validates, then moves the workflow on. A silent run (a pin added without any screen)
        /// throws on invalid input and saves the record instead of opening the next node.
        /// </summary>
        public void FormValidation(bool silent)
        {
            ValidationResult = Mvx.Resolve<IWorkflowValidationService>().ValidateForm(this).ToList();
            if (ValidationResult.Any())
            {
                var message = string.Join(Environment.NewLine, ValidationResult);
                if (silent)
                    throw new InvalidOperationException(message);
                AlertDispatcher.DisplayAlert(message, Title);
                return;
            }

            var (moveOn, nodeType, key) = NavMoveNext();
            if (moveOn && !silent)
            {
                ShowViewModel(nodeType, key);
                return;
            }

            WorkflowContext.SaveState();
            WorkflowService.SetWorkflowState(WorkflowContext.UniqueIdentifier, null);
        }

        /// <summary>
        /// Called when the screen comes back, for example after a form-field workflow linked a
        /// record to one of the fields that can start one.
        /// </summary>
        public void UpdateOnViewRefresh()
        {
            foreach (var field in Sections.SelectMany(section => section.Fields).Where(field => field.CanStartWorkflow))
                field.UpdateState();
        }

        public void Close()
        {
            Close(this);
        }
    }
}
