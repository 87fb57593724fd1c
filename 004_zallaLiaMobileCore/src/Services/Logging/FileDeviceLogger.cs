/*
 * Concrete logger. Starting a session opens a log named from the current UTC time and writes a
 * start line. Stopping writes a finish line and then closes the log. The open, append, close and
 * user-info hooks have empty bodies. The constructor sets the report targets to Local, Analytics
 * and Crash.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Services.Logging
{
    public class FileDeviceLogger : DeviceLogger, IFileDeviceLogger
    {

        public FileDeviceLogger(IAppLoggerService appLoggerService)
            : base(appLoggerService)
        {
            LoggerSetup.Reports = new List<LoggerReport>
            {
                LoggerReport.Local,
                LoggerReport.Analytics,
                LoggerReport.Crash
            };
        }

        /// <summary>
        /// The sortable "s" format has colons, which become dots here. So HH:mm:ss turns into
        /// HH.mm.ss, followed by ".log".
        /// </summary>
        protected static string GetFilename()
        {
            return string.Format("{0}.log", System.DateTime.UtcNow.ToString("s").Replace(":", "."));
        }

        protected override void OpenLog(string filename)
        {
        }

        protected override void AppendToLog(string message)
        {
        }

        protected override void CloseLog()
        {
        }

        public override void SetLoggerUserInfo(UserProfile userProfile)
        {
        }

        /// <summary>
        /// The log is opened before the first line is written. StopLogger reverses this order.
        /// </summary>
        public override void StartLogger()
        {
            OpenLog(GetFilename());
            Log("Starting log session ...");
        }

        public override void StopLogger()
        {
            Log("Finishing log session ...");
            CloseLog();
        }
    }
}
