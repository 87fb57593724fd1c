/*
 * Holds one informational cell's text and its Order position within a row.
 */
namespace zallaLia.Mobile.Core.ViewModels.ProgressSchedules
{
    public class ProgressScheduleInfoCellViewModel : ViewModel
    {
        public string Value { get; set; }
        public int Order { get; set; }
    }
}
