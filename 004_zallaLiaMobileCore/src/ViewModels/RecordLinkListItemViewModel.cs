using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// A record linked to or from the record on screen; tapping it opens that record.
    /// </summary>
    public class RecordLinkListItemViewModel : ViewModel
    {
        public int RecordID { get; set; }

        public string RecordDefinitionName { get; set; }

        public string RecordDisplayID { get; set; }

        public ICommand ListItemTappedCommand => new MvxCommand(() => ShowViewModel<DetailedRecordViewModel>(new Dictionary<string, string>
        {
            { ViewModelLocator.ObjectID, RecordID.ToString() }
        }));
    }
}
