/*
 * Base logger that turns error, event and metric calls into single timestamped lines and passes
 * them to the inherited Log methods. Each single-string overload wraps its input in a one-item
 * list and forwards to a list overload. The list overloads all build their line with BuildLogLine.
 * Errors also collect extra data from the app logger service when one is set, and they are logged
 * between start and finish dividers. The list overloads return false and log nothing for null or
 * empty input. Log-file listing and the timer hooks do nothing at this level.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using zallaLia.Mobile.Core.Services.Logging;

namespace zallaLia.Mobile.Core.Services.Logging
{
    public abstract class DeviceLogger : BaseDeviceLogger, IDeviceLogger
    {
        public DeviceLogger(IAppLoggerService appLoggerService)
            : base(appLoggerService)
        {
        }

        /// <summary>
        /// Always an empty list, since this level keeps no log files.
        /// </summary>
        public override IEnumerable<string> GetLogFiles()
        {
            return new List<string>();
        }

        /// <summary>
        /// Timer hooks have empty bodies here.
        /// </summary>
        public override void SetTimerEnd()
        {
        }

        public override void SetTimerStart()
        {
        }

        public override void AddLogStartDivider(string divider)
        {
            LogStartDivider(divider);
        }

        public override void AddLogFinishDivider(string divider)
        {
            LogFinishDivider(divider);
        }

        /// <summary>
        /// A null exception returns false and logs nothing. If AppLoggerSvc is null, the collated
        /// data passed to Log is null too.
        /// </summary>
        public override bool TrackError(System.Exception ex, Dictionary<string, object> customErrorData = null,
            List<string> tagData = null, List<string> breadcrumbGroups = null)
        {
            if (ex!=null)
            {
                SortedDictionary<string, object> collatedErrorData = AppLoggerSvc?.TrackAppCreateErrorData(customErrorData, breadcrumbGroups);

                // Banner dividers frame the exception so it stands out among ordinary lines. The
                // list overload passes null dividers instead.
                AddLogStartDivider("\n>>>>>>>>>>>>>>>>>>>>>>>>>  Begin: Error + Breadcrumbs  >>>>>>>>>>>>>>>>>>>>>>>>>");
                Log(ex, collatedErrorData);
                AddLogFinishDivider("<<<<<<<<<<<<<<<<<<<<<<<<<   End: Error + Breadcrumbs   <<<<<<<<<<<<<<<<<<<<<<<<<\n");
                return true;
            }
            return false;
        }

        public override bool TrackError(string errorData, Dictionary<string, object> customErrorData = null,
            List<string> tagData = null, List<string> breadcrumbGroups = null)
        {
            // Only a null string is rejected. An empty string still goes on as a one-item list and
            // is logged.
            if (errorData!=null)
            {
                List<string> dataList = new List<string>{errorData};
                return TrackError(dataList, customErrorData, tagData, breadcrumbGroups);
            }
            return false;
        }

        public override bool TrackError(List<string> errorData, Dictionary<string, object> customErrorData = null,
            List<string> tagData = null, List<string> breadcrumbGroups = null)
        {
            // Null entries inside a non-empty list do not stop logging; string.Join writes them as
            // empty text.
            if (errorData != null && errorData.Any())
            {
                // The level is always Error, whatever is being tracked.
                string errorLine = BuildLogLine(LoggerLevel.Error, errorData);

                SortedDictionary<string, object> collatedErrorData = AppLoggerSvc?.TrackAppCreateErrorData(customErrorData, breadcrumbGroups);

                AddLogStartDivider(null);
                Log(errorLine, collatedErrorData);
                AddLogFinishDivider(null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// There is no null check. A null string becomes a one-item list, returns true and is
        /// logged with an empty data part.
        /// </summary>
        public override bool TrackEvent(string eventData, LoggerLevel loggerLevel = LoggerLevel.None)
        {
            List<string> dataList = new List<string>{eventData};
            return TrackEvent(dataList, loggerLevel);
        }

        public override bool TrackEvent(List<string> eventData, LoggerLevel loggerLevel = LoggerLevel.None)
        {
            if (eventData != null && eventData.Any())
            {
                string eventLine = BuildLogLine(loggerLevel, eventData);

                Log(eventLine);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Routes through the event list overload, so a metric line is formatted and logged exactly
        /// like an event.
        /// </summary>
        public override bool TrackMetric(string metricData, LoggerLevel loggerLevel = LoggerLevel.None)
        {
            List<string> dataList = new List<string> { metricData };
            return TrackEvent(dataList, loggerLevel);
        }

        public override bool TrackMetric(List<string> metricData, LoggerLevel loggerLevel = LoggerLevel.None)
        {
            if (metricData != null && metricData.Any())
            {
                string eventLine = BuildLogLine(loggerLevel, metricData);

                Log(eventLine);
                return true;
            }
            return false;
        }

        /// <summary>
        /// For example, level Error with data ["a","b"] gives "&lt;UTC time&gt; : Error : a, b".
        /// The time uses LoggerConstants.LogDateTimeFormat and the level prints as its enum name.
        /// </summary>
        private string BuildLogLine(LoggerLevel loggerLevel, List<string> data)
        {
            StringBuilder logBuilder = new StringBuilder();
            logBuilder.Append(System.DateTime.UtcNow.ToString(LoggerConstants.LogDateTimeFormat));
            logBuilder.Append(" : ");
            logBuilder.Append(loggerLevel);
            logBuilder.Append(" : ");

            string dataLine = string.Join(", ", data);
            logBuilder.Append(dataLine);
            return logBuilder.ToString();
        }
    }
}
