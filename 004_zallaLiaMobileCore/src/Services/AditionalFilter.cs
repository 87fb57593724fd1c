/*
 * Extra record filters; its only member is AfterTodaysDate, with value 0.
 */
namespace zallaLia.Mobile.Core.Services
{
    public enum AditionalFilter
    {
        AfterTodaysDate = 0
    }
}
