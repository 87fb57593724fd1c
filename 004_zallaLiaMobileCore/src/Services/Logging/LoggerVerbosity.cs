/*
 * Lists three verbosity settings, Low, Medium and High, in rising order.
 */
namespace zallaLia.Mobile.Core.Services.Logging
{
    public enum LoggerVerbosity
    {
        Low,
        Medium,
        High
    }
}
