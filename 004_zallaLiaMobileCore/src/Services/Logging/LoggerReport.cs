/*
 * Declares report destinations with explicit values 0 to 3, and the three report types: event,
 * metric and error.
 */
namespace zallaLia.Mobile.Core.Services.Logging
{
    public enum LoggerReport
    {
        None = 0,
        Local = 1,
        Analytics = 2,
        Crash = 3
    }

    public enum LoggerReportType
    {
        Event,
        Metric,
        Error
    }
}
