using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.ViewModels.Plans;
using zallaLia.Mobile.Core.ViewModels.Workflows;

namespace zallaLia.Mobile.Core
{
    /// <summary>
    /// Record details screen: fields by section, attachments, linked records and plan links, with
    /// the actions on the record (continue its workflow, pin it to a plan, roll back, remove
    /// unsynced files). Built by the record service, or by SQLite-net from the record cache.
    /// </summary>
    public class DetailedRecordViewModel : RecordViewModel, ISaveAttachments
    {
        public ObservableCollection<RecordFieldViewModel> AllFields { get; set; }

        public ObservableCollection<RecordSectionViewModel> Sections { get; set; }

        public bool CanContinueWorkflow { get; set; }

        public string StepName { get; set; }

        public ObservableCollection<RecordFileViewModel> Videos { get; set; } = new ObservableCollection<RecordFileViewModel>();

        public ObservableCollection<RecordFileViewModel> Documents { get; set; } = new ObservableCollection<RecordFileViewModel>();

        public ObservableCollection<RecordLinkListItemViewModel> LinkedTo { get; set; } = new ObservableCollection<RecordLinkListItemViewModel>();

        public ObservableCollection<RecordLinkListItemViewModel> LinkedFrom { get; set; } = new ObservableCollection<RecordLinkListItemViewModel>();

        public List<PlanLink> PlanLinks { get; set; }

        /// <summary>
        /// Raised after an action changed the record, so the view can rebuild its pages.
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// Read-only, so SQLite-net does not map it; an unknown record has attachments enabled.
        /// </summary>
        public bool DisableAttachments => ObjectID != 0 && (GetRecord()?.RecordDefinition?.DisableAttachments ?? false);

        public int NumberOfLinkedRecords => (LinkedTo?.Count ?? 0) + (LinkedFrom?.Count ?? 0);

        public bool HasLinkedRecords => NumberOfLinkedRecords > 0;

        public ICommand ShowLinkedItemsCommand => new MvxCommand(() => ShowViewModel<RecordLinkViewModel>(new Dictionary<string, string>
        {
            { ViewModelLocator.RecordID, ObjectID.ToString() }
        }));

        /// <summary>
        /// Opens the node after the record's current one; the record cache only allows this when
        /// that node is a form or a choice.
        /// </summary>
        public ICommand ContinueWorkflow => new MvxCommand(() =>
        {
            var record = GetRecord();
            ShowViewModel((NodeType)record.CurrentNode.NextNode.NodeTypeID, record);
        });

        public ICommand AddPinToPlan => new MvxCommand(() => ShowViewModel<PlanGroupListViewModel>(new Dictionary<string, string>
        {
            { ViewModelLocator.PinRecordID, ObjectID.ToString() },
            { ViewModelLocator.PinRecordDefinitionID, RecordDefinitionID.ToString() }
        }));

        public ICommand DisplayDeleteFilesConfirmation => new MvxCommand(() => Confirm("Remove the files of this record that are not synced yet?", () =>
        {
            Mvx.Resolve<IRecordService>().DeleteAllAssociatedFilesForRecord(GetRecord());
            UpdateAfterAction();
            Updated?.Invoke(this, EventArgs.Empty);
        }));

        /// <summary>
        /// A placeholder record is deleted by the rollback, so the screen closes; any other record
        /// loses its pending changes and stays open.
        /// </summary>
        public ICommand DisplayRollbackConfirmation => new MvxCommand(() => Confirm("Roll back the changes made to this record?", () =>
        {
            var recordService = Mvx.Resolve<IRecordService>();
            var record = GetRecord();
            recordService.RollbackPlanLink(ObjectID);
            recordService.Rollback(record);
            if (record.IsPlaceholder)
            {
                Close();
                return;
            }
            UpdateAfterAction();
            Updated?.Invoke(this, EventArgs.Empty);
        }));

        /// <summary>
        /// Reloads the record from the service into this instance, so bindings keep their source.
        /// </summary>
        public void UpdateAfterAction()
        {
            if (ObjectID == 0)
                return;

            var current = Mvx.Resolve<IRecordService>().GetDetailedRecordViewModel(ObjectID);
            Description = current.Description;
            Status = current.Status;
            Summary = current.Summary;
            StepName = current.StepName;
            SyncState = current.SyncState;
            CanContinueWorkflow = current.CanContinueWorkflow;
            RecordDisplayID = current.RecordDisplayID;
            RecordDefinitionName = current.RecordDefinitionName;
            AllFields = current.AllFields;
            Sections = current.Sections;
            ListFields = current.ListFields;
            Images = current.Images;
            Videos = current.Videos;
            Documents = current.Documents;
            LinkedTo = current.LinkedTo;
            LinkedFrom = current.LinkedFrom;
            PlanLinks = current.PlanLinks;
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// The file always goes to this record, whatever ID the caller passes; it is saved waiting
        /// for upload and the record is marked as needing a sync.
        /// </summary>
        public void SaveAttachments(string filename, int recordID, string name)
        {
            var file = new RecordFile
            {
                Filename = name,
                DateUploaded = DateTime.UtcNow,
                RecordID = ObjectID,
                StorageKey = filename,
                RequireUpload = true,
                IsDownloaded = true
            };
            Mvx.Resolve<IRepository<RecordFile>>().Save(file);
            Mvx.Resolve<IRecordCache>().ProcessRecord(GetRecord());
            Mvx.Resolve<IRecordRepository>().UpdateRecordRequiresSync(ObjectID);

            var fileViewModel = new RecordFileViewModel
            {
                ID = file.ID,
                RecordID = ObjectID,
                Filename = name,
                StorageKey = filename,
                RequireUpload = true,
                IsDownloaded = true,
                DateUploaded = file.DateUploaded
            };
            if (FileUtilities.IsImage(filename))
                Images.Add(fileViewModel);
            else if (FileUtilities.IsVideo(filename))
                Videos.Add(fileViewModel);
            else if (FileUtilities.IsDocument(filename))
                Documents.Add(fileViewModel);

            Updated?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            Close(this);
        }

        private static void Confirm(string message, Action confirmed)
        {
            Mvx.Resolve<IAlertDispatcher>().DisplayPrompt(new Prompt
            {
                Message = message,
                Type = PromptType.Confirm,
                SubmittedAction = result => confirmed()
            });
        }
    }
}
