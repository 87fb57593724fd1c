/*
 * Lists the three project page tabs: dashboard, record list and plan list.
 */
namespace zallaLia.Mobile.Core.ViewModels
{
    public enum ProjectPageTabs
    {
        Dashboard,
        RecordList,
        PlanList
    }
}
