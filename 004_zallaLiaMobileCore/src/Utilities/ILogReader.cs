using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Utilities
{
    /// <summary>
    /// Reads the stored log files.
    /// </summary>
    public interface ILogReader
    {
        /// <summary>
        /// Gets the log files.
        /// </summary>
        /// <returns>The log files as list of string.</returns>
        IEnumerable<string> GetLogFiles();
    }
}
