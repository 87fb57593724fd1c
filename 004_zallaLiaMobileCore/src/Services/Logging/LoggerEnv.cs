/*
 * Lists the logging environments: development, staging and live.
 */
namespace zallaLia.Mobile.Core.Services.Logging
{
    public enum LoggerEnv
    {
        Dev,
        Staging,
        Live
    }
}
