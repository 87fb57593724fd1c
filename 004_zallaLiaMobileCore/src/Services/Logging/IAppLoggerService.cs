/*
 * Declares an app-level logging facade over loggers registered per LoggerProvider. It starts and
 * stops them, passes on user info, writes start and finish dividers, and lists log files per
 * provider. Errors, events and metrics each accept a single string or a list of strings, and
 * errors also accept an exception. Each Track method returns a bool. Breadcrumbs are grouped by
 * name, can be read back as a dictionary of lists, and can be cleared one name at a time or as a
 * batch.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Services.Logging
{
    public interface IAppLoggerService
    {

        void RegisterAppLogger(LoggerProvider loggerProvider, IBaseAppLogger logger);
        bool UnregisterAppLogger(LoggerProvider loggerProvider, IBaseAppLogger logger);
        void SetAppLoggerUserInfo(UserProfile userProfile);
        void AddLogStartDivider(string divider = null);
        void AddLogFinishDivider(string divider = null);
     

        void StartLogger();
        void StopLogger();
        IEnumerable<string> GetLoggerFiles(LoggerProvider loggerProvider);

        /// <summary>
        /// Custom data, tags and breadcrumb group names all default to null, so a caller may pass
        /// only the error itself.
        /// </summary>
        bool TrackAppError(System.Exception ex, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null);
        bool TrackAppError(string errorData, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null);
        bool TrackAppError(List<string> errorData, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null);

        bool TrackAppEvent(string eventData, LoggerLevel loggerLevel);
        bool TrackAppEvent(List<string> eventData, LoggerLevel loggerLevel);

        bool TrackAppEventAndLeaveBreadcrumb(string eventData, LoggerLevel loggerLevel, string breadcrumb);
        bool TrackAppEventAndLeaveBreadcrumb(List<string> eventData, LoggerLevel loggerLevel, string breadcrumb);

        bool TrackAppMetric(string metricData, LoggerLevel loggerLevel);
        bool TrackAppMetric(List<string> metricData, LoggerLevel loggerLevel);

        bool TrackAppMetricAndLeaveBreadcrumb(string metricData, LoggerLevel loggerLevel, string breadcrumb);
        bool TrackAppMetricAndLeaveBreadcrumb(List<string> metricData, LoggerLevel loggerLevel, string breadcrumb);

        void TrackAppAddBreadcrumb(string breadcrumb, string data, LoggerLevel loggerLevel);

        Dictionary<string, List<LoggerBreadcrumb>> TrackAppGetBreadcrumbs();

        /// <summary>
        /// The single-name overload returns a bool, while the list overload returns nothing.
        /// </summary>
        bool TrackAppClearBreadcrumbs(string breadcrumb);

        void TrackAppClearBreadcrumbs(List<string> breadcrumbs);

        /// <summary>
        /// Builds a key-sorted dictionary from the custom error data and the named breadcrumb
        /// groups.
        /// </summary>
        SortedDictionary<string, object> TrackAppCreateErrorData(Dictionary<string, object> customErrorData, List<string> breadcrumbGroups);

      }
}
