using System;
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Services.Logging
{
	public class ConsoleDeviceLogger : DeviceLogger, IConsoleDeviceLogger
	{
        public ConsoleDeviceLogger (IAppLoggerService appLoggerService) : base(appLoggerService)
        {
            // Console Setup
            this.LoggerSetup.Reports = new List<LoggerReport> { LoggerReport.Local, LoggerReport.Analytics, LoggerReport.Crash };
        }

        protected override void OpenLog(string logName)
		{
			// The log name is written as the first line, since there is no file to open.
			AppendToLog(logName);
		}

		/// <summary>
		/// Every device Log call ends here. With an empty body, all console output is discarded.
		/// </summary>
		protected override void AppendToLog(string message)
		{
		}

		protected override void CloseLog()
		{
			// Nothing to do when the log is closed
		}

        public override void SetLoggerUserInfo(UserProfile userProfile) { }

        /// <summary>
        /// The log is opened before the first line is written, and stopping writes the last line
        /// before the log is closed. AppendToLog expects this order.
        /// </summary>
        public override void StartLogger()
        {
            // Open the log file
            OpenLog("Console");

            // Add first line
            Log("Starting log session ...");
        }

        public override void StopLogger()
        {
            // Add last line
            Log("Finishing log session ...");

            // Close the log file
            CloseLog();
        }
    }
}
