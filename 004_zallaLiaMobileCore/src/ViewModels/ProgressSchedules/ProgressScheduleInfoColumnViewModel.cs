/*
 * Describes an informational column: its heading, whether it is sorted, the direction, and its
 * Order position.
 */
namespace zallaLia.Mobile.Core.ViewModels.ProgressSchedules
{
    public class ProgressScheduleInfoColumnViewModel : ViewModel
    {
        public string Name { get; set; }
        public bool IsSorted { get; set; }
        public ProgressScheduleInfoColumnSortDirection SortDirection { get; set; }
        public int Order { get; set; }
    }
}
