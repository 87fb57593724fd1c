/*
 * Converts record files and their markups between the stored RecordFile model and
 * RecordFileViewModel, in both directions. The collection methods apply the single-item mappers
 * lazily through Select, so nothing is converted until the result is enumerated. Blank or
 * whitespace thumbnail keys become empty strings on both sides.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels.Forms;
using RecordFile = zallaLia.Mobile.Core.Data.Records.RecordFile;

namespace zallaLia.Mobile.Core.Utilities
{
    class FileViewModelConverter
    {
        public static IEnumerable<RecordFile> FromViewModels(IEnumerable<RecordFileViewModel> viewModels)
        {
            return viewModels.Select(FromViewModel);
        }


        public static RecordFile FromViewModel(RecordFileViewModel viewModel)
        {
            // IsDownloaded is always set to true here, whatever the view model holds.
            return new RecordFile()
            {
                ID = viewModel.ID,
                Filename = viewModel.Filename,
                IsDownloaded = true,
                ThumbnailUrl = string.IsNullOrWhiteSpace(viewModel.ThumbnailKey) ? "" : viewModel.ThumbnailKey,
                LargeThumbnailUrl = string.IsNullOrWhiteSpace(viewModel.LargeThumbnailKey) ? "" : viewModel.LargeThumbnailKey,
                RequireUpload = viewModel.RequireUpload,
                StorageKey = viewModel.StorageKey,
                DateUploaded = viewModel.DateUploaded,
                Markups = GetMarkups(viewModel),
                RecordID = viewModel.RecordID
            };
        }

        /// <summary>
        /// Each enumeration of the returned sequence builds new view models.
        /// </summary>
        public static IEnumerable<RecordFileViewModel> FromDbModels(IEnumerable<RecordFile> files)
        {
            return files.Select(FromDbModel);
        }
        
        /// <summary>
        /// Markups are copied at once into an ObservableCollection, with DateUploaded shown as
        /// DateAdded; file.Markups must not be null.
        /// </summary>
        private static RecordFileViewModel FromDbModel(RecordFile file)
        {
            return new RecordFileViewModel
            {
                ID = file.ID,
                Filename = file.Filename,
                DateUploaded = file.DateUploaded,
                IsDownloaded = file.IsDownloaded,
                ThumbnailKey = string.IsNullOrWhiteSpace(file.ThumbnailUrl) ? "" : file.ThumbnailUrl,
                LargeThumbnailKey = string.IsNullOrWhiteSpace(file.LargeThumbnailUrl) ? "" : file.LargeThumbnailUrl,
                RecordID = file.RecordID,
                StorageKey = file.StorageKey,
                RequireUpload = file.RequireUpload,
                Markups = new ObservableCollection<MarkupFileViewModel>(
                    file.Markups.Select(markup => new MarkupFileViewModel
                    {
                        DateAdded = markup.DateUploaded,
                        ID = markup.ID,
                        IsDownloaded = markup.IsDownloaded,
                        RecordFileID = markup.RecordFileID,
                        RequireUpload = markup.RequireUpload,
                        StorageKey = markup.StorageKey
                    }))
            };
        }

        /// <summary>
        /// A null or empty Markups collection yields an empty list. Otherwise a deferred projection
        /// of the current markups is returned, which maps DateAdded back to DateUploaded and copies
        /// the ID, the storage key and the upload and download flags.
        /// </summary>
        private static IEnumerable<MarkupFile> GetMarkups(RecordFileViewModel viewModel)
        {
            if (viewModel.Markups == null || viewModel.Markups.Count == 0)
            {
                return new List<MarkupFile>();
            }

            return viewModel.Markups.Select(markup => new MarkupFile
            {
                ID = markup.ID,
                StorageKey = markup.StorageKey,
                RequireUpload = markup.RequireUpload,
                DateUploaded = markup.DateAdded,
                IsDownloaded = markup.IsDownloaded
            });


        }
    }
}
