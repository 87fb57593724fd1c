namespace zallaLia.Mobile.Core.Services.Logging
{
    public static class AppLoggerServiceExtensions
    {
        /// <summary>
        /// Logs a view's life-cycle step at Info level under the System breadcrumb group.
        /// </summary>
        public static bool TrackAppEventAndLeaveBreadcrumb(this IAppLoggerService appLoggerService, string eventData)
        {
            return appLoggerService.TrackAppEventAndLeaveBreadcrumb(eventData, LoggerLevel.Info, LoggerConstants.System);
        }
    }
}
