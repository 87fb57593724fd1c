using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// A dashboard widget: its title, colour and the number of records its filter matches.
    /// Tapping it hands the filter to whoever listens, which shows the matching records.
    /// </summary>
    public class WidgetItemViewModel : ViewModel
    {
        public string Title { get; set; }

        public Colour Colour { get; set; }

        public int MatchedRecords { get; set; }

        public RecordFilter Filter { get; set; }

        public event FilterChosen FilterSelected;

        public ICommand ItemTappedCommand => new MvxCommand(() => FilterSelected?.Invoke(Filter));
    }
}
