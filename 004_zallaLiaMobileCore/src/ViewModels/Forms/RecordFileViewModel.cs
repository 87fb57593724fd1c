/*
 * Shows one stored record file along with its markups, and gives the commands that open it. One
 * command opens the file in its own view; the other opens the form of the record it belongs to.
 * Navigation parameters are passed as strings, so numeric IDs are converted before being handed to
 * ShowViewModel.
 */
using System;
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.Annotations;
using Cirrious.MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;

namespace zallaLia.Mobile.Core.ViewModels.Forms
{
    public class RecordFileViewModel : ViewModel
    {
        /// <summary>
        /// Id of the item in the database
        /// </summary>
        public int ID { get; set; }

        public int RecordID { get; set; }

        /// <summary>
        /// The key that points to the physical file.
        /// </summary>
        public string StorageKey { get; set; }

        public string Filename { get; set; }

        [CanBeNull]
        public string ThumbnailKey { get; set; }

        [CanBeNull]
        public string LargeThumbnailKey { get; set; }

        public DateTime DateUploaded { get; set; }

        /// <summary>
        /// A new command is built on each read. Tapping opens another instance of this view model,
        /// keyed by the file's ID and storage key.
        /// </summary>
        public ICommand RecordFileTappedCommand { get { return new MvxCommand(OpenRecordFiles); } }

        private void OpenRecordFiles()
        {
            ShowViewModel<RecordFileViewModel>(new Dictionary<string, string>
                                               {
                                                   {ObjectIDKey, Convert.ToString(ID)},
                                                   {"RecordFileStorageKey", StorageKey}
                                               });
        }

        public void Close()
        {
            Close(this);
        }

        public bool RequireUpload { get; set; }

        public Action Update { get; set; }

        /// <summary>
        /// Starts as an empty collection, so adding markups needs no null check.
        /// </summary>
        public ObservableCollection<MarkupFileViewModel> Markups { get; set; } = new ObservableCollection<MarkupFileViewModel>();

        public bool IsDownloaded { get; set; }

        public int WorkflowID { get; set; }

        public bool RecordIsPlaceholder { get; set; }

        public ICommand ShowFromView
        {
            get
            {
                // Opens the owning record's form, passing WorkflowID and RecordID as strings. For
                // example, RecordID 42 is sent as "42".
                return new MvxCommand(() => ShowViewModel<FormViewModel>(new Dictionary<string, string>
                                                                         {
                                                                             {ViewModelLocator.WorkflowID, WorkflowID.ToString()},
                                                                             {ViewModelLocator.ObjectID, Convert.ToString(RecordID)}
                                                                         }));
            }
        }
    }
}
