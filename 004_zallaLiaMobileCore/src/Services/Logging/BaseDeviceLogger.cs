using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace zallaLia.Mobile.Core.Services.Logging
{
	/// <summary>
	/// Device loggers format text and hand it to AppendToLog. The storage behind OpenLog,
	/// AppendToLog and CloseLog is left to subclasses.
	/// </summary>
	public abstract class BaseDeviceLogger : BaseAppLogger, IBaseDeviceLogger
	{
		public BaseDeviceLogger(IAppLoggerService appLoggerService) : base(appLoggerService) {}

        // More general methods and smaller interface; (less specific logging)
        public void LogStartDivider(string divider = null)
        {
            // Passing null selects the default Begin banner. Passing an empty string writes an
            // empty line.
            if (divider == null)
            {
                Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Begin >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
            }
            else
            {
                Log(divider);
            }
        }

        // More general methods and smaller interface; (less specific logging)
        public void LogFinishDivider(string divider = null)
        {
            if (divider == null)
            {
                Log("<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< End <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<\n");
            }
            else
            {
                Log(divider);
            }
        }

        // More general methods and smaller interface; (less specific logging)
        // message parameter is light formatted.
        public void Log(string logData, IDictionary<string, object> customlogData = null)
        {
            // Wraps the single message so that both overloads share one formatting path.
            List<string> logDataList = new List<string>() { logData };
            Log(logDataList, customlogData);
        }

        // More general methods and smaller interface; (less specific logging)
        // message parameter is light formatted.
        public void Log(List<string> logData, IDictionary<string, object> customlogData = null)
        {
            StringBuilder builder = new StringBuilder();

            // Custom entries are written before the message, one "key : value" line each. A null
            // value is written as empty.
            if (customlogData != null)
            {
                foreach (var item in customlogData)
                {
                    builder.Append(item.Key);
                    builder.Append(" : ");
                    builder.Append(item.Value ?? string.Empty);
                    builder.AppendLine();
                }
            }

            // Several messages are joined on one line with ", ". A null or empty list writes only
            // the custom entries.
            if (logData != null && logData.Any())
            {
                // Grab data and convert to string
                var loggerData = string.Join(", ", logData);
                builder.Append(loggerData);
                builder.AppendLine();
            }

            AppendToLog(builder.ToString());
        }

        // More general methods and smaller interface; (less specific logging)
        // exception and message parameters are light formatted.
        public void Log(Exception exception, IDictionary<string, object> customlogData = null)
        {
            StringBuilder builder = new StringBuilder();

            if (customlogData != null)
            {
                foreach (var item in customlogData)
                {
                    builder.Append(item.Key);
                    builder.Append(" : ");
                    builder.Append(item.Value ?? string.Empty);
                    builder.AppendLine();
                }
            }

            if (exception != null)
            {
                // Appending the exception writes its ToString, which includes the type, message
                // and stack trace.
                builder.Append(exception);
                builder.AppendLine();
            }

            AppendToLog(builder.ToString());
        }

        // Formatting errors are written to the log instead of breaking the caller
        private static void AppendFormatToStringBuilder(StringBuilder builder, string message, object[] format)
        {
            try
            {
                // A message whose placeholders do not match its arguments would throw here.
                // Instead, the raw message, each argument and the exception are written.
                builder.AppendFormat(message, format);
            }
            catch (Exception ex)
            {
                builder.AppendFormat("Exception occurred formatting message '{0}' with parameters:", message);
                builder.AppendLine();
                // Iterating a null format array would throw inside this catch block.
                foreach (var item in format)
                {
                    builder.AppendFormat(" * {0}", item);
                    builder.AppendLine();
                }
                builder.Append(ex);
                builder.AppendLine("-----------------------");
            }
        }

        // Open a log file by virtue of a disk file identified via passed in name
        protected abstract void OpenLog(string filename);

		// Append to an OPENED disk log file
		protected abstract void AppendToLog(string message);

		// CLose LOG
		protected abstract void CloseLog();
	}
}
