/*
 * Lists query build stages in declared order, with implicit values 0 to 4.
 */
namespace zallaLia.Mobile.Core.Services
{
    public enum RecordQueryBuilderBuildOrder : int
    {
        LimitDataset,
        BaseFilter,
        AditionalFilter,
        OrderBy,
        LimitOffset
    }
}
