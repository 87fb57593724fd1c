/*
 * Declares a device logger that writes start and finish dividers and log entries. An entry comes
 * from a string, a list of strings or an exception, each with optional custom data.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Services.Logging
{
    public interface IBaseDeviceLogger
    {
        void LogStartDivider(string divider = null);
        void LogFinishDivider(string divider = null);

        void Log(string logData, IDictionary<string, object> customlogData = null);
        void Log(List<string> logData, IDictionary<string, object> customlogData = null);
        void Log(System.Exception exception, IDictionary<string, object> customlogData = null);
    }
}
