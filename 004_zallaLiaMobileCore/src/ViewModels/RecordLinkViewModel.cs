using System.Collections.ObjectModel;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// Linked records screen: a record with the records it links to and the records linking to
    /// it, each as a full record row. Built by the record service.
    /// </summary>
    public class RecordLinkViewModel : ViewModel
    {
        public DetailedRecordViewModel RecordViewModel { get; set; }

        public int RecordID { get; set; }

        public ObservableCollection<DetailedRecordViewModel> LinkedTo { get; set; }

        public ObservableCollection<DetailedRecordViewModel> LinkedFrom { get; set; }

        public void Close()
        {
            Close(this);
        }
    }
}
