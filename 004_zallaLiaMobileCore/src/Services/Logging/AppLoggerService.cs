using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Services.Logging
{
	/// <summary>
	/// Routes each report type to every registered logger whose LoggerSetup.Reports lists it.
	/// Loggers are keyed by provider, so at most one logger exists per provider. Breadcrumbs are
	/// kept per group key until they are cleared.
	/// </summary>
	public class AppLoggerService : IAppLoggerService
	{
		#region Queries PRIVATE

		// Standard Logggers based on platform
		private Dictionary<LoggerProvider, IBaseAppLogger> _loggers = new Dictionary<LoggerProvider, IBaseAppLogger>();

		// Breadcrumb trails with task Id
		private Dictionary<string, List<LoggerBreadcrumb>> _loggerBreadcrumbs {get;} = new Dictionary<string, List<LoggerBreadcrumb>>();

		// Counter for duplication for app logs
		protected int DuplicateLogCount {get;set;} = 0;

		// Current Log time to provide stamp
		private string LogDateTimeDisplay => DateTime.UtcNow.ToString(LoggerConstants.LogDateTimeFormat);

		// Current Logger Verbosity Level Override
		private LoggerVerbosity _loggerVerbosityType {get;set;}

		// Current Logger Env Type
		private LoggerEnv LoggerEnvType { get; set; }

		// True while LoggerError is stopping the loggers
		private bool _loggerErrorActive;
		
		#endregion

		#region Methods PUBLIC

		// Register new logger in the app service
		public void RegisterAppLogger(LoggerProvider loggerProvider, IBaseAppLogger logger)
		{
			// Registering a provider that is already present is silently ignored. The first logger
			// registered for a provider stays until it is unregistered.
			if (!_loggers.ContainsKey(loggerProvider))
			{
				// Add new logger
				_loggers.Add(loggerProvider, logger);
			}
		}

		// Unregister a logger from the app service
		public bool UnregisterAppLogger(LoggerProvider loggerProvider, IBaseAppLogger logger)
		{
			// Removal is by provider key only. The logger argument is not compared, so any
			// instance can remove whatever logger holds that provider.
			return _loggers.Remove(loggerProvider);
		}

		// Set User ID for Trackers using user profile info
		public void SetAppLoggerUserInfo(UserProfile userProfile)
		{
			try
			{
				// An exception from one logger ends the loop, so the loggers after it are not
				// updated. The failure then goes to LoggerError, which stops every logger.
				_loggers.ForEach(x =>
				{
					// Set User Profile Config
					x.Value.SetLoggerUserInfo(userProfile);
				});
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
		}

		// Get Log files from Logger
		public IEnumerable<string> GetLoggerFiles(LoggerProvider loggerProvider)
		{
			IEnumerable<string> logFiles = new List<string>();
			try
			{
				// If the provider is not registered, FirstOrDefault yields a null Value. The
				// resulting exception is caught, and the empty list from above is returned.
				logFiles = _loggers.FirstOrDefault(x => x.Key == loggerProvider).Value.GetLogFiles();
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
			return logFiles;
		}

		// Add start divider to local device logger it the minimum for app logger
		public void AddLogStartDivider(string divider)
		{
			try
			{
				// Only loggers whose setup includes LoggerReport.Local receive dividers.
				_loggers
					.Where(x => x.Value.LoggerSetup.Reports.Contains(LoggerReport.Local))
					.ForEach(x =>
					{
						x.Value.AddLogStartDivider(divider);
					});
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
		}

		// Add finish divider to local device logger it the minimum for app logger
		public void AddLogFinishDivider(string divider)
		{
			try
			{
				_loggers
					.Where(x => x.Value.LoggerSetup.Reports.Contains(LoggerReport.Local))
					.ForEach(x =>
					{
						x.Value.AddLogFinishDivider(divider);
					});
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
		}

		/// <summary>
		/// Starts every registered logger in dictionary order. If one logger throws, the loop ends
		/// and LoggerError stops all of them.
		/// </summary>
		public void StartLogger()
		{
			try
			{
				_loggers.ForEach(x =>
				{
					x.Value.StartLogger();
				});
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
		}

		public void StopLogger()
		{
			try
			{
				_loggers.ForEach(x =>
				{
					x.Value.StopLogger();
				});
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
		}

		// Track Error
		// OPTIONAL : grab custom Error data and TaK data and breadcrumb to support tracing
		public bool TrackAppError(Exception ex,
			Dictionary<string, object> customErrorData = null,
			List<string> tagData = null,
			List<string> breadcrumbGroups = null)
		{
			try
			{
				// This returns true even when a logger threw. Callers cannot tell delivery failure
				// from success here.
				_loggers
					.Where(x => x.Value.LoggerSetup.Reports.Contains(LoggerReport.Crash))
					.ForEach(x =>
					{
						x.Value.TrackError(ex, customErrorData, tagData, breadcrumbGroups);
					});
			}
			catch (Exception exc)
			{
				LoggerError(exc);
			}
			return true;
		}

		// Track Error
		// OPTIONAL : grab custom Error data and Tag data and breadcrumb to support tracing
		public bool TrackAppError(string errorData,
			Dictionary<string, object> customErrorData = null,
			List<string> tagData = null,
			List<string> breadcrumbGroups = null)
		{
			try
			{
				// The single string is wrapped in a list so that every crash logger receives the
				// list overload.
				return TrackAppError(new List<string>() { errorData }, customErrorData, tagData, breadcrumbGroups);
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
			return false;
		}

		// Track Error
		// OPTIONAL : grab custom Error data and Tag data and breadcrumb to support tracing
		public bool TrackAppError(List<string> errorData,
			Dictionary<string, object> customErrorData = null,
			List<string> tagData = null,
			List<string> breadcrumbGroups = null)
		{
			try
			{
				// This also returns true when the loop failed, unlike the event and metric paths,
				// which return false.
				_loggers
					.Where(x => x.Value.LoggerSetup.Reports.Contains(LoggerReport.Crash))
					.ForEach(x =>
					{
						x.Value.TrackError(errorData, customErrorData, tagData, breadcrumbGroups);
					});
			}
			catch (Exception exc)
			{
				LoggerError(exc);
			}
			return true;
		}

		// Track Analytic Event
		public bool TrackAppEvent(string eventData, LoggerLevel loggerLevel)
		{
			try
			{
				return TrackAppEvent(new List<string>() { eventData }, loggerLevel);
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
			return false;
		}

		// Track Analytic Event
		public bool TrackAppEvent(List<string> eventData, LoggerLevel loggerLevel)
		{
			try
			{
				// Only loggers with LoggerReport.Analytics configured receive events.
				_loggers
					.Where(x => x.Value.LoggerSetup.Reports.Contains(LoggerReport.Analytics))
					.ForEach(x =>
					{
						x.Value.TrackEvent(eventData, loggerLevel);
					});
				return true;
			}
			catch (Exception exc)
			{
				LoggerError(exc);
			}
			return false;
		}

		// Track Analytic Event with breadcrumb options
		public bool TrackAppEventAndLeaveBreadcrumb(string eventData, LoggerLevel loggerLevel, string breadcrumb)
		{
			try
			{
				return TrackAppEventAndLeaveBreadcrumb(new List<string>() { eventData }, loggerLevel, breadcrumb);
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
			return false;
		}

		// Track Analytic Event with breadcrumb options
		public bool TrackAppEventAndLeaveBreadcrumb(List<string> eventData, LoggerLevel loggerLevel, string breadcrumb)
		{
			try
			{
				// For each item, the breadcrumb is recorded before the event is sent. A logger
				// failure therefore still leaves the crumb for that item, but later items are
				// dropped.
				foreach (var logEvent in eventData)
				{
					// Add to breadcrumb list
					TrackAppAddBreadcrumb(breadcrumb, logEvent, loggerLevel);

					_loggers
						.Where(x => x.Value.LoggerSetup.Reports.Contains(LoggerReport.Analytics))
						.ForEach(x =>
						{
							x.Value.TrackEvent(logEvent, loggerLevel);
						});
				}
				return true;
			}
			catch (Exception exc)
			{
				LoggerError(exc);
			}
			return false;
		}

		// Track Analytic Metrics
		public bool TrackAppMetric(string metricData, LoggerLevel loggerLevel)
		{
			try
			{
				return TrackAppMetric(new List<string>() { metricData }, loggerLevel);
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
			return false;
		}

		// Track Analytic Metrics
		public bool TrackAppMetric(List<string> metricData, LoggerLevel loggerLevel)
		{
			try
			{
				_loggers
					.Where(x => x.Value.LoggerSetup.Reports.Contains(LoggerReport.Analytics))
					.ForEach(x =>
					{
						x.Value.TrackMetric(metricData, loggerLevel);
					});
				return true;
			}
			catch (Exception exc)
			{
				LoggerError(exc);
			}
			return false;
		}

		// Track Analytic Metric with breadcrumb options
		public bool TrackAppMetricAndLeaveBreadcrumb(string metricData, LoggerLevel loggerLevel, string breadcrumb)
		{
			try
			{
				return TrackAppMetricAndLeaveBreadcrumb(new List<string>() { metricData }, loggerLevel, breadcrumb);
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
			return false;
		}

		// Track Analytic Event with breadcrumb options
		public bool TrackAppMetricAndLeaveBreadcrumb(List<string> metricData, LoggerLevel loggerLevel, string breadcrumb)
		{
			try
			{
				foreach (var logMetric in metricData)
				{
					// Add to breadcrumb list
					TrackAppAddBreadcrumb(breadcrumb, logMetric, loggerLevel);

					// Metrics sent with a breadcrumb go through TrackEvent, not TrackMetric, so
					// analytics loggers see them as events.
					_loggers
						.Where(x => x.Value.LoggerSetup.Reports.Contains(LoggerReport.Analytics))
						.ForEach(x =>
						{
							x.Value.TrackEvent(logMetric, loggerLevel);
						});
				}
				return true;
			}
			catch (Exception exc)
			{
				LoggerError(exc);
			}
			return false;
		}

		// Track Breadcrumbs
		public void TrackAppAddBreadcrumb(string breadcrumb, string data, LoggerLevel loggerLevel)
		{
			try
			{
				// Populate breadcrumb
				var logCrumb = new LoggerBreadcrumb(data, loggerLevel);

				// Append breadcrumb to breadcrumbs
				if (logCrumb != null)
				{
					List<LoggerBreadcrumb> loggerBreadcrumbs;
					// A group key that exists with a null list is not replaced. Add would then
					// throw on the duplicate key, and that error is routed to LoggerError.
					bool sessionFound = _loggerBreadcrumbs.TryGetValue(breadcrumb, out loggerBreadcrumbs);
					if (sessionFound && loggerBreadcrumbs != null)
					{
						loggerBreadcrumbs.Add(logCrumb);
					}
					else
					{
						_loggerBreadcrumbs.Add(breadcrumb, new List<LoggerBreadcrumb>() { logCrumb });
					}
				}
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
		}

		// Get Breadcrumbs
		public Dictionary<string, List<LoggerBreadcrumb>> TrackAppGetBreadcrumbs()
		{
			// Return breadcrumbs
			return _loggerBreadcrumbs;
		}

		// Clear Breadcrumb
		public bool TrackAppClearBreadcrumbs(string breadcrumb)
		{
			// Returns false when the group key is absent.
			return _loggerBreadcrumbs.Remove(breadcrumb);
		}

		// Clear Breadcrumb based on match list
		public void TrackAppClearBreadcrumbs(List<string> breadcrumbs)
		{
			// A null list throws here, because this method has no try block.
			breadcrumbs.ForEach(x => _loggerBreadcrumbs.Remove(x));
		}

		#endregion

		#region Methods PRIVATE

		/// <summary>
		/// Stops all loggers, then throws and swallows its own exception. No error ever leaves this
		/// method, and the only lasting effect is that the loggers are stopped.
		/// </summary>
		private void LoggerError(Exception ex)
		{
			if (_loggerErrorActive)
			{
				return;
			}
			_loggerErrorActive = true;
			try
			{
				// Stop Logger
				StopLogger();

				throw new Exception("App Logger Service Error", ex);
			}
			catch { }
			finally
			{
				_loggerErrorActive = false;
			}
		}

		/// <summary>
		/// Builds a key-sorted map of breadcrumbs from the requested groups, followed by the custom
		/// data. The string keys sort ordinally by culture, so timestamp keys appear in time order
		/// only if the timestamp format sorts that way.
		/// </summary>
		public SortedDictionary<string, object> TrackAppCreateErrorData(
			Dictionary<string, object> customErrorData, List<string> breadcrumbGroups)
		{
			SortedDictionary<string, object> errorDataReturn = new SortedDictionary<string, object>();
			try
			{
				// Add All error breadcrumbs to the Error Data List
				// Grab breadcrumbs for the task chain
				var taskId = breadcrumbGroups?.Distinct();

				// Grab breadcrumbs for task id
				var taskBreadcrumbs = TrackAppGetBreadcrumbs();
				// Returns only custom data when no groups are given or no breadcrumbs exist.
				if (taskId != null && taskId.Any() && taskBreadcrumbs != null && taskBreadcrumbs.Any())
				{
					foreach (var breadcrumb in taskId)
					{
						List<LoggerBreadcrumb> loggerBreadcrumbs = null;
						// A null group name is skipped. Dictionary.TryGetValue would throw on a
						// null key.
						bool crumbsFound = (breadcrumb == null) ? false : taskBreadcrumbs.TryGetValue(breadcrumb, out loggerBreadcrumbs);
						if (loggerBreadcrumbs != null && crumbsFound && loggerBreadcrumbs.Any())
						{
							foreach (var loggerBreadcrumb in loggerBreadcrumbs)
							{
								// Send LogData only once. Because addDictonaty can not handle dulicate data we have to do this check!!
								if (!errorDataReturn.ContainsKey(loggerBreadcrumb.LogDateTimeDisplay))
								{
									errorDataReturn.Add(
										loggerBreadcrumb.LogDateTimeDisplay,
										string.Format("{0} : {1} : {2}", breadcrumb, loggerBreadcrumb.LoggerLevel, loggerBreadcrumb.Data)
									);
								}
								else
								{
									// Crumbs that share a timestamp get a suffix from a shared
									// counter, for example "ts(0)", then "ts(1)". The counter is
									// never reset, so the suffixes keep rising across calls. If a
									// suffixed key already exists, Add still throws.
									errorDataReturn.Add(
										loggerBreadcrumb.LogDateTimeDisplay + String.Format("({0})", DuplicateLogCount++),
										string.Format("{0} : {1} : {2}", breadcrumb, loggerBreadcrumb.LoggerLevel, loggerBreadcrumb.Data)
									);
								}
							}
						}
					}
				}

				// Add All custom error data to the Error Data List
				if (customErrorData != null && customErrorData.Any())
				{
					foreach (var item in customErrorData)
					{
						if (!errorDataReturn.ContainsKey(item.Key))
						{
							errorDataReturn.Add(item.Key, item.Value);
						}
						else
						{
							// A custom key that collides with an earlier key gets the same kind of
							// counter suffix instead of overwriting the earlier entry.
							errorDataReturn.Add(item.Key + String.Format("({0})", DuplicateLogCount++), item.Value);
						}
					}
				}

				return errorDataReturn;
			}
			catch (Exception ex)
			{
				LoggerError(ex);
			}
			// Reached only after an exception. Any partly built data is discarded.
			return new SortedDictionary<string, object>();
		}

		#endregion
	}
}
