/*
 * Row view model for one record in a list, holding display values set by whoever creates it and
 * commands that navigate from it. Reading the tap command loads the record from the repository by
 * ObjectID. A placeholder record opens a FormViewModel seeded with workflow, object, first plan
 * link position, plan and hotspot; any other record opens the detailed record view. The attachment
 * and sync commands open their pages with the record's ID under the key "RecordID".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class RecordViewModel : ViewModel
    {
        public int ObjectID { get; set; }

        public string RecordDisplayID { get; set; }

        public string Description { get; set; }

        public int RecordDefinitionID { get; set; }

        public string RecordDefinitionName { get; set; }

        public bool HasPendingAttachmentUploads { get; set; }

        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The format gives two-digit day, month and year separated by spaces.
        /// </summary>
        public string CreationDateString => CreationDate.ToString("dd MM yy");

        public string Summary { get; set; }

        public string Status { get; set; }

        public Colour? StatusColour { get; set; }

        public string CreatedBy { get; set; }

        public RecordSyncState SyncState { get; set; }

        public ObservableCollection<RecordFieldViewModel> ListFields { get; set; }

        public bool HasPendingChanges { get; set; }

        public ObservableCollection<RecordFileViewModel> Images { get; set; } = new ObservableCollection<RecordFileViewModel>();

        public ICommand ListItemTappedCommand
        {
            get
            {
                // The record is fetched each time this property is read, not when the command
                // runs, so the choice between the two commands reflects the record at read time.
                var record = GetRecord();

                if (record.IsPlaceholder)
                {
                    return new MvxCommand(() =>
                    {
                        // When the record has no plan links, FirstOrDefault yields null and
                        // Convert.ToString turns each null value into an empty string for the
                        // coordinates and plan ID.
                        ShowViewModel<FormViewModel>(new Dictionary<string, string>
                        {
                            { ViewModelLocator.WorkflowID, record.WorkflowVersion.WorkflowID.ToString() },
                            { ViewModelLocator.ObjectID, Convert.ToString(ObjectID) },
                            { ViewModelLocator.XCoordinate, Convert.ToString(record.PlanLinks.FirstOrDefault()?.XLocation) },
                            { ViewModelLocator.YCoordinate, Convert.ToString(record.PlanLinks.FirstOrDefault()?.YLocation) },
                            { ViewModelLocator.PlanID, Convert.ToString(record.PlanLinks.FirstOrDefault()?.PlanID) },
                            { ViewModelLocator.AssociatedHotspot, Convert.ToString(AssosiateHotspotId) }
                        });
                    });
                }

                // A non-placeholder record is opened by its object ID alone.
                return new MvxCommand(() => ShowViewModel<DetailedRecordViewModel>(new Dictionary<string, string>
                {
                    { ViewModelLocator.ObjectID, Convert.ToString(ObjectID) }
                }));
            }
        }

        public bool RequiresAttachmentDownload { get; set; }

        public int AssosiateHotspotId { get; set; }

        private static readonly List<string> NotAllowedFileFormats = new List<string> { ".dwg", ".dwf", ".html", ".mht", ".htm", ".ppt", ".pptx", ".nwd", ".aiff", ".mp3", ".wav", ".pdf", ".tiff", ".tif", ".ogg", ".webm" };

        /// <summary>
        /// The repository is resolved from the IoC container on every call, and each call fetches
        /// the record anew.
        /// </summary>
        public Record GetRecord()
        {
            return Mvx.Resolve<IRepository<Record>>().Get(ObjectID);
        }

        /// <summary>
        /// True when every attached file's storage key contains one of the listed extensions
        /// anywhere in it; it is also true for a record with no files.
        /// </summary>
        private bool HasDocuments
        {
            get
            {
                return GetRecord().RecordFiles.All(x => NotAllowedFileFormats.Any(f => x.StorageKey.Contains(f)));
            }
        }

        public ICommand AttachmentTappedCommand
        {
            get
            {
                return new MvxCommand(ShowSyncAttachmentView);
            }
        }

        public ICommand SyncTappedCommand
        {
            get
            {
                return new MvxCommand(ShowSyncView);
            }
        }

        public void ShowSyncAttachmentView()
        {
            // The key is the literal "RecordID" rather than a ViewModelLocator constant, so the
            // receiving view model must read it under that exact name.
            ShowViewModel<AttachmentSynchroniserViewModel>(new Dictionary<string, string>
            {
                {
                    "RecordID",
                    ObjectID.ToString()
                }
            });
        }

        public void ShowSyncView()
        {
            ShowViewModel<SyncViewModel>(new Dictionary<string, string>
            {
                {
                    "RecordID",
                    ObjectID.ToString()
                }
            });
        }
    }
}
