/*
 * Lists logger backends: None at 0, local console, local file, and Raygun.
 */
namespace zallaLia.Mobile.Core.Services.Logging
{
    public enum LoggerProvider
    {
        None,
        LocalConsole,
        LocalFile,
        Raygun
    }
}
