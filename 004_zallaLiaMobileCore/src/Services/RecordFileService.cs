/*
 * Loads a record file through its repository and turns it, together with each of its markups, into
 * view models for forms. Deleting passes the ID straight to the repository.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels.Forms;
using System.Collections.ObjectModel;
using System.Linq;

namespace zallaLia.Mobile.Core.Services
{
    internal class RecordFileService : IRecordFileService
    {
        #region Fields

        private readonly IRepository<RecordFile> _recordFileRepository;

        #endregion

        #region Constructors

        public RecordFileService(IRepository<RecordFile> recordFileRepository)
        {
            _recordFileRepository = recordFileRepository;
        }

        #endregion

        #region IRecordFileService

        public RecordFileViewModel GetRecordFileViewModel(int id)
        {
            RecordFile data = _recordFileRepository.Get(id);

            // Each markup is projected into a new MarkupFileViewModel inside a new
            // ObservableCollection, so the view model's collection is separate from data.Markups.
            return new RecordFileViewModel
            {
                ID = data.ID,
                Markups = new ObservableCollection<MarkupFileViewModel>(data.Markups.Select(markup => new MarkupFileViewModel
                {
                    ID = markup.ID,
                    StorageKey = markup.StorageKey,
                    RecordFileID = markup.RecordFileID,
                    RequireUpload = markup.RequireUpload,
                })),
                StorageKey = data.StorageKey
            };
        }

        public void DeleteRecordFile(int id)
        {
            _recordFileRepository.Delete(id);
        }

        #endregion
    }
}
