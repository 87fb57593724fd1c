/*
 * Declares the contract each pluggable logger implements, and each carries its own LoggerSetup. It
 * covers registration against a LoggerProvider, user info, timer start and end markers, starting
 * and stopping, dividers and log file listing. Error, event and metric tracking mirrors the app
 * logger service, but with no breadcrumbs.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Services.Logging
{
	public interface IBaseAppLogger
	{
        LoggerSetup LoggerSetup { get; set; }

        void RegisterLogger(LoggerProvider loggerProvider);
        void UnregisterLogger(LoggerProvider loggerProvider);

        void SetLoggerUserInfo(UserProfile userProfile);

        void SetTimerEnd();

        void SetTimerStart();

		IEnumerable<string> GetLogFiles();

        void StartLogger();
		void StopLogger();

        void AddLogStartDivider(string divider);
		void AddLogFinishDivider(string divider);

		bool TrackError(System.Exception ex, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null);
		bool TrackError(string errorData, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null);
		bool TrackError(List<string> errorData, Dictionary<string, object> customErrorData = null, List<string> tagData = null, List<string> breadcrumbGroups = null);

		/// <summary>
		/// The level defaults to LoggerLevel.None here, whereas the app logger service makes
		/// callers pass a level.
		/// </summary>
		bool TrackEvent(string eventData, LoggerLevel loggerLevel = LoggerLevel.None);
		bool TrackEvent(List<string> eventData, LoggerLevel loggerLevel = LoggerLevel.None);

		bool TrackMetric(string metricData, LoggerLevel loggerLevel = LoggerLevel.None);
		bool TrackMetric(List<string> metricData, LoggerLevel loggerLevel = LoggerLevel.None);
	}

}
