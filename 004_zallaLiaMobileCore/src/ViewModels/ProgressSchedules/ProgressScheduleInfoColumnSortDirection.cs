/*
 * Gives sort directions as bytes, Ascending at 0 and Descending at 1.
 */
namespace zallaLia.Mobile.Core.ViewModels.ProgressSchedules
{
    public enum ProgressScheduleInfoColumnSortDirection : byte
    {
        Ascending = 0,
        Descending,
    }
}
