/*
 * Builds timestamped log entries and hands each one to a subclass that owns the actual file. Start
 * opens a file named from the current UTC time and writes a first entry. Every Log call formats
 * one entry as text and passes it to AppendLogFile. A message whose placeholders don't match its
 * arguments is written as a fallback report instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace zallaLia.Mobile.Core.Utilities
{
    public abstract class BaseLogger : ILogger, ILogReader
    {
        protected abstract void OpenLogFile(string filename);
        protected abstract void AppendLogFile(string message);
        protected abstract void CloseLogFile();

        public abstract IEnumerable<string> GetLogFiles();

        /// <summary>
        /// The sortable "s" pattern gives yyyy-MM-ddTHH:mm:ss, and the colons become dots, so the
        /// name has the shape yyyy-MM-ddTHH.mm.ss.log.
        /// </summary>
        private static string GetFilename()
        {
            return String.Format("{0}.log", DateTime.UtcNow.ToString("s").Replace(":", "."));
        }


        public void Log(string message, params object[] format)
        {
            Log(null, message, format);
        }

        public void Log(Exception exception, string message = null, params object[] format)
        {
            var sb = new StringBuilder();
           
            sb.Append(DateTime.UtcNow.ToString("s"));  
            sb.Append(": ");
            
            if (message != null)
            {
                AppendFormatToStringBuilder(sb, message, format);
            }
            

            if (exception != null)
            {
                // The exception text follows the message with no separator.
                sb.Append(exception);
            }

            sb.AppendLine();

            AppendLogFile(sb.ToString());
        }

        public void LogDivider()
        {
            Log("==========================================================================================");
        }

        private static void AppendFormatToStringBuilder(StringBuilder builder, string message, object[] format)
        {
            // For example, "{1}" with one argument throws a FormatException. The catch then writes
            // the raw message, each argument on its own line, the exception and a dashed line.
            try
            {
                builder.AppendFormat(message, format);
            }
            catch (Exception ex)
            {
                builder.AppendFormat("Exception occurred formatting message '{0}' with parameters:", message);
                builder.AppendLine();

                foreach (var f in format)
                {
                    builder.AppendFormat(" * {0}", f);
                    builder.AppendLine();
                }

                builder.Append(ex);

                builder.AppendLine("-----------------------");
            }
        }

        public void Start()
        {
            // The file is opened before the first entry is written, and that entry goes through
            // the same Log path.
            OpenLogFile(GetFilename());
            Log("Opening log session.");
        }
    }
}
