using System;

namespace zallaLia.Mobile.Core.Services.Logging
{
    /// <summary>
    /// An app fault that is reported through the logger service rather than thrown.
    /// </summary>
    public class AppLoggerException : Exception
    {
        public AppLoggerException(string message) : base(message)
        {
        }
    }
}
