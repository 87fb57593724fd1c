using zallaLia.Mobile.Core.Data.Local;
using System;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Services.Logging
{
	/// <summary>
	/// Base for every logger. Reports in LoggerSetup decide which calls from AppLoggerService reach
	/// this logger, so a subclass must set them or it receives nothing.
	/// </summary>
	public abstract class BaseAppLogger : IBaseAppLogger
	{
		/// <summary>
		/// Starts with a default setup. Subclasses replace Reports in their constructors.
		/// </summary>
		public LoggerSetup LoggerSetup {get;set;} = new LoggerSetup();

		protected IAppLoggerService AppLoggerSvc {get;set;}

		public BaseAppLogger (IAppLoggerService appLoggerService)
		{
			AppLoggerSvc = appLoggerService;
		}

		// Initialize access logger
		public void RegisterLogger(LoggerProvider loggerProvider)
		{
			// With no service, registration does nothing. The logger then never receives routed
			// calls.
			AppLoggerSvc?.RegisterAppLogger(loggerProvider, this);
		}

		// Unregister access logger
		public void UnregisterLogger(LoggerProvider loggerProvider)
		{
			// Removes whatever logger is registered under this provider, which may not be this
			// instance.
			AppLoggerSvc?.UnregisterAppLogger(loggerProvider, this);
		}

		// Set User ID for Trackers
		public abstract void SetLoggerUserInfo(UserProfile userProfile);

		// Get Log files from device
		public abstract IEnumerable<string> GetLogFiles();

		// Set Logger Timespan ended to measure performance
		public abstract void SetTimerEnd();

		// Set Logger Timespan started to measure performance
		public abstract void SetTimerStart();

		// Logger Started
		public abstract void StartLogger();

		// Logger Stopped
		public abstract void StopLogger();

		// Add Divider for device logs
		public abstract void AddLogStartDivider(string divider);

		// Add Divider for device logs
		public abstract void AddLogFinishDivider(string divider);

		// Track Error
		// OPTIONAL : grab custom Error data and Tag data and breadcrumb to support tracing
		public abstract bool TrackError(Exception ex,
			Dictionary<string, object> customErrorData = null,
			List<string> tagData = null,
			List<string> breadcrumbGroups = null);

		// Track Error
		// OPTIONAL : grab custom Error data and Tag data and breadcrumb to support tracing
		public abstract bool TrackError(string errorData,
			Dictionary<string, object> customErrorData = null,
			List<string> tagData = null,
			List<string> breadcrumbGroups = null);

		// Track Error
		// OPTIONAL : grab custom Error data and Tag data and breadcrumb to support tracing
		public abstract bool TrackError(List<string> errorData,
			Dictionary<string, object> customErrorData = null,
			List<string> tagData = null,
			List<string> breadcrumbGroups = null);

		// Track Analytic Event
		public abstract bool TrackEvent(string eventData, LoggerLevel loggerLevel = LoggerLevel.None);

		// Track Analytic Event
		public abstract bool TrackEvent(List<string> eventData, LoggerLevel loggerLevel = LoggerLevel.None);

		// Track Analytic Metric
		public abstract bool TrackMetric(string metricData, LoggerLevel loggerLevel = LoggerLevel.None);

		// Track Analytic Metric
		public abstract bool TrackMetric(List<string> metricData, LoggerLevel loggerLevel = LoggerLevel.None);
	}
}
