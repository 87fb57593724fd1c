/*
 * Declares attachment saving by file name, record ID and name. It keeps separate observable
 * collections for images, videos and documents.
 */
using System.Collections.ObjectModel;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.ViewModels.Workflows
{
	public interface ISaveAttachments
	{
		void SaveAttachments (string filename, int recordID, string name);
        ObservableCollection<RecordFileViewModel> Images { get; set; }
        ObservableCollection<RecordFileViewModel> Videos { get; set; }
        ObservableCollection<RecordFileViewModel> Documents { get; set; }
	}
}
