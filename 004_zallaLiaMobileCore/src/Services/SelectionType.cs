/*
 * Lists selection kinds with explicit values, from All at 0 to FileSize at 7.
 */
namespace zallaLia.Mobile.Core.Services
{
    public enum SelectionType : int
    {
        All = 0,
        Count = 1,
        OverdueDateSectionCount = 2,
        DateGroupingSectionCount = 3,
        AnyOverdueFlag = 4,
        AllDateStates = 5,
        Ids = 6,
        FileSize = 7,

    }
}
