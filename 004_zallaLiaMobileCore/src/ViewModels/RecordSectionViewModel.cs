/*
 * Plain data holder pairing a section title with the record fields shown under it.
 */
using System.Collections.ObjectModel;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class RecordSectionViewModel
    {
        public string Title { get; set; }
        public ObservableCollection<RecordFieldViewModel> Fields { get; set; }
    }
}
