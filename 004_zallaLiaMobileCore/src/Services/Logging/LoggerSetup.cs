/*
 * Logger configuration as three lists, for report targets, environments and verbosity levels. Each
 * list starts empty rather than null.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Services.Logging
{
    public class LoggerSetup
    {
        public List<LoggerReport> Reports { get; set; } = new List<LoggerReport>();
        public List<LoggerEnv> Envs { get; set; } = new List<LoggerEnv>();
        public List<LoggerVerbosity> Levels { get; set; } = new List<LoggerVerbosity>();
    }
}
