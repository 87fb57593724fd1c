/*
 * A file attachment row linked to a RecordFile through the indexed RecordFileID, holding its
 * storage key, size, upload date, thumbnail URLs, download and upload flags, and the sync GUID and
 * ID that ISyncObject uses.
 */
using System;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Records
{
    public class MarkupFile : IRecord, IUploadable, IFileAttachment, ISyncObject
    {
        #region Columns
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ClientSideOnly]
        public string Url { get; set; }

		public string StorageKey { get; set; }

        public long FileSize { get; set; }

        [ClientSideOnly]
        public bool IsDownloaded { get; set; }

        [ClientSideOnly]
        public bool RequireUpload { get; set; }

        [Indexed]
        [ForeignKey(typeof(RecordFile))]
		[SyncForeignKey(typeof(RecordFile))]
        public int RecordFileID { get; set; }

        [Indexed]
        [MaxLength(36)]
        public string SyncGuid { get; set; }

        [ClientSideOnly]
        public string ThumbnailUrl { get; set; }

        [ClientSideOnly]
        public string LargeThumbnailUrl { get; set; }

        /// <summary>
        /// AttachmentSizeVersion is nullable and reads back as null when unset, while DateUploaded
        /// is a non-nullable DateTime that defaults to DateTime.MinValue.
        /// </summary>
        public int? AttachmentSizeVersion { get; set; }

        public DateTime DateUploaded { get; set; }
        #endregion

        [Indexed]
        public int SyncID { get; set; }
    }
}
