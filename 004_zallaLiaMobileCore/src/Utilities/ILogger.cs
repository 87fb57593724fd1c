/*
 * Declares a format-style logger for messages and exceptions, plus a divider.
 */
using System;

namespace zallaLia.Mobile.Core.Utilities
{
    public interface ILogger
    {
        void Log(string message, params object[] format);
        void Log(Exception exception, string message = null, params object[] format);
        void LogDivider();
    }
}
