using zallaLia.Mobile.Core.Data.Local;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Services.Logging
{
	/// <summary>
	/// Cloud loggers keep no local files and have no session lifecycle. Subclasses only implement
	/// user info and the tracking calls.
	/// </summary>
	public abstract class CloudLogger : BaseAppLogger, ICloudLogger
	{
		public CloudLogger(IAppLoggerService appLoggerService) : base(appLoggerService) {}

        // GetFiles Placeholder
		public override IEnumerable<string> GetLogFiles()
		{
			// Gives a fresh empty list, so callers can enumerate it without a null check.
			return new List<string>();
		}

		// SetTimerEnd Placeholder
		public override void SetTimerEnd()
		{
		}

		// SetTimerStart Placeholder
		public override void SetTimerStart()
		{
		}

		// StartLogger Placeholder
		public override void StartLogger()
		{
		}

		// StopLogger Placeholder
		public override void StopLogger()
		{
		}

		// Add Divider for device logs
		public override void AddLogStartDivider(string divider)
		{
		}

		// Add Divider for device logs
		public override void AddLogFinishDivider(string divider)
		{
		}
	}
}
