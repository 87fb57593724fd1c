/*
 * Lists log severities, with implicit values from None at 0 to Fatal at 5.
 */
namespace zallaLia.Mobile.Core.Services.Logging
{
    public enum LoggerLevel
    {
        None,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
