/*
 * Parses scanned QR text of the form appName:version:projectId:syncId into a read-only result; the
 * constructor is private, so FromString is the only way to build one.
 */
using System;
using System.Linq;

namespace zallaLia.Mobile.Core.Utilities
{
    public class QrScanResult
    {
        public string AppName { get; private set; }
        public int Version { get; private set; }
        public int ProjectId { get; private set; }
        public int OptionGroupValueSyncId { get; private set; }
        public bool IsKnownVersion { get; private set; }

        QrScanResult(string appName, int version, int projectId, int syncId, bool isKnownVersion)
        {
            AppName = appName;
            Version = version;
            ProjectId = projectId;
            OptionGroupValueSyncId = syncId;
            IsKnownVersion = isKnownVersion;
        }

        /// <summary>
        /// Expects colon-separated appName:version:projectId:syncId. Fewer than four parts or a
        /// non-numeric field throw FormatException.
        /// </summary>
        public static QrScanResult FromString(string scannedString)
        {
            var parts = scannedString.Split(':');
            // Parts after the fourth are ignored; a null input fails even earlier, at Split.
            if (parts.Count() < 4)
                throw new FormatException("Unknown QR Code format \"" + scannedString + "\"");
            
            var appName = parts[0];
            // Convert.ToInt32 throws FormatException for text that isn't a number and
            // OverflowException for values outside the int range.
            var version = Convert.ToInt32(parts[1]);
            var projectId = 0;
            var syncId = 0;

            // Only version 1 is marked known; other versions are parsed the same way, so
            // "app:2:12:34" gives ProjectId 12, sync ID 34 and IsKnownVersion false.
            if (version == 1)
            {
                projectId = Convert.ToInt32(parts[2]);
                syncId = Convert.ToInt32(parts[3]);
                return new QrScanResult(appName, version, projectId, syncId, isKnownVersion: true);
            }
            else
            {
                projectId = Convert.ToInt32(parts[2]);
                syncId = Convert.ToInt32(parts[3]);
                return new QrScanResult(appName, version, projectId, syncId, isKnownVersion: false);
            }
        }
    }
}
