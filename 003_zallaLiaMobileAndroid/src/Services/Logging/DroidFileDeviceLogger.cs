/*
 * Writes log text to files in an "iSnaglogs" folder under the personal folder for the
 * FileDeviceLogger base class, which chooses the file name and decides when to open, append and
 * close. Each message is flushed as soon as it is written, and the listing of log files leaves out
 * the last file by name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Services.Logging;

namespace zallaLia.Mobile.Android.Services.Logging
{
    public class DroidFileDeviceLogger : FileDeviceLogger, IDroidFileDeviceLogger
    {
        public DroidFileDeviceLogger(IAppLoggerService appLoggerService) : base(appLoggerService) { }

        StreamWriter _writer;
        /// <summary>
        /// Recomputed on every read, so opening and listing use the same path.
        /// </summary>
        private static string LogDirectory => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "iSnaglogs");

        protected override void OpenLog(string filename)
        {
            var logDirectory = LogDirectory;
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            // Append opens or creates the file and starts writing at its end, so an
            // existing file's content is kept.
            var file = File.Open(Path.Combine(logDirectory, filename), FileMode.Append, FileAccess.Write, FileShare.Read);
            _writer = new StreamWriter(file);
        }

        protected override void AppendToLog(string message)
        {
            _writer.Write(message);
            // Flushing after every write puts each message in the file at once instead of holding
            // it in the writer's buffer.
            _writer.Flush();
        }

        protected override void CloseLog()
        {
            _writer.Dispose();
        }

        public override IEnumerable<string> GetLogFiles()
        {
            var files = Directory.GetFiles(LogDirectory).Select(entry => "logs" + entry.Replace(LogDirectory, ""));
            var orderedFiles = files.OrderBy(entry => entry).ToList();
            // Paths become "logs" plus the part after the folder and are sorted as strings, and
            // then the last one is dropped: /a, /b, /c gives logs/a and logs/b; an empty folder
            // gives Take(-1), which is an empty list.
            return orderedFiles.Take(orderedFiles.Count - 1).ToList() ?? new List<string>();
        }
    }
}
