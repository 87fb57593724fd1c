/*
 * Loads a record file view model by ID and deletes a record file by ID.
 */
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Services
{
    public interface IRecordFileService
    {
        RecordFileViewModel GetRecordFileViewModel(int id);
        void DeleteRecordFile(int id);
    }
}
