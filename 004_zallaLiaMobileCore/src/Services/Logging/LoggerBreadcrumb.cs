/*
 * One captured log entry: its level, its text and the UTC time of creation. A display string is
 * formatted with LoggerConstants.LogDateTimeFormat.
 */
using System;

namespace zallaLia.Mobile.Core.Services.Logging
{
    public class LoggerBreadcrumb
    {
        public LoggerLevel LoggerLevel { get; set; }
        public string LogDateTimeDisplay => LogDateTime.ToString(LoggerConstants.LogDateTimeFormat);
        public DateTime LogDateTime { get; set; } = System.DateTime.UtcNow;
        public string Data { get; set; }

        public LoggerBreadcrumb(string data, LoggerLevel loggerLevel)
        {
            Data = data;
            LoggerLevel = loggerLevel;

        }
    }
}
