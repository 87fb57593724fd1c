/*
 * Lists the time units a task range can use, numbered 0 to 3 from Hours up to Months.
 */
namespace zallaLia.Mobile.Core.Data.Tasks
{
    public enum TimeRangeIndicator
    {
        Hours = 0,
        Days = 1,
        Weeks = 2,
        Months = 3
    }
}
