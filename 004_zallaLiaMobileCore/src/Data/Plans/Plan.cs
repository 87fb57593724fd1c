/*
 * Describes a plan image stored as a SQLite row that syncs with a server. The class attributes
 * list server properties to ignore, and ClientSideOnly marks local values such as the URLs and the
 * download flag. The Ignore collections for pins, hotspots and option mappings are not columns, so
 * they must be filled separately. ProjectID is the sync root and PlanGroupID links to a PlanGroup.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Annotations;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Utilities;
using MoreLinq;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Plans
{
    [IgnoreServerProperty("AttachmentSizeVersion")]
    [IgnoreServerProperty("Processing")]
    [IgnoreServerProperty("TileSourceKey")]
    [IgnoreServerProperty("TileFileSize")]
    [IgnoreServerProperty("PakFileSize")]
    public class Plan : IRecord, ISyncObject, IFileAttachment
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Name { get; set; }

        public int WidthInPixels { get; set; }

        public int HeightInPixels { get; set; }

        [SyncRoot, Indexed]
        public int ProjectID { get; set; }

        [Ignore]
        public IEnumerable<PlanLink> Pins { get; set; }

        [Ignore]
        public IEnumerable<PlanHotspot> Hotspots { get; set; } 

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }

        [ClientSideOnly]
        public string Url { get; set; }

        /// <summary>
        /// UserDatabaseManager maps this key to a native path and deletes the file when a project's
        /// plan files are removed.
        /// </summary>
        public string StorageKey { get; set; }

        [ClientSideOnly]
        public string ThumbnailUrl { get; set; }

        [ClientSideOnly]
        public string LargeThumbnailUrl { get; set; }

        public long FileSize { get; set; }

        [ClientSideOnly]
        public bool IsDownloaded { get; set; }

        public int ZoomLevelCount { get; set; }

        [Ignore]
        public IEnumerable<PlanOptionGroupValueMapping> OptionGroupValueMappings { get; set; }

        [Indexed]
        [SyncForeignKey(typeof(PlanGroup))]
        [ForeignKey(typeof(PlanGroup), RequiresAccessor = false)]
        public int PlanGroupID { get; set; }
    }
}
