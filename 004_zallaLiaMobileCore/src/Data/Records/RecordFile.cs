/*
 * Stores a file attached to a Record as a SQLite row, holding its StorageKey, Filename, size,
 * upload date, client-side URLs and download and RequireUpload flags. IsImage, IsVideo and
 * IsDocument are ignored computed properties that classify the file from StorageKey through
 * FileUtilities. Markups is an ignored collection, not stored with the row.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.Utilities;

namespace zallaLia.Mobile.Core.Data.Records
{
	[IgnoreServerProperty("AttachmentSizeVersion")]
	[IgnoreServerProperty("UserID")]
	public class RecordFile : IRecord, ISyncObject, IUploadable, IFileAttachment
	{
		/// <summary>
		/// Shared prefix strings for thumbnail names; as static readonly fields they are not table
		/// columns.
		/// </summary>
		public readonly static string ThumbnailUrlPrefix = "thumbnail-";
		public readonly static string LargeThumbnailUrlPrefix = "LargeThumbnail-";

		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[ClientSideOnly]
        public string Url { get; set; }

		public string StorageKey { get; set; }

		public string Filename { get; set; }

		[ClientSideOnly]
        public string ThumbnailUrl { get; set; }

		[ClientSideOnly]
		public string LargeThumbnailUrl { get; set; }

		public long FileSize { get; set; }

		[ClientSideOnly]
        public bool IsDownloaded { get; set; }

		public DateTime DateUploaded { get; set; }

		[Ignore]
		public IEnumerable<MarkupFile> Markups { get; set; }

		[ClientSideOnly]
		public bool RequireUpload { get; set; }

        [Indexed, ForeignKey(typeof(Record)), SyncForeignKey(typeof(Record))]
        public int RecordID { get; set; }

        [Indexed, MaxLength(36)]
		public string SyncGuid { get; set; }

		[Ignore]
		public bool IsImage
		{
			// Classifies by StorageKey, not Filename, and the two values may differ.
			get { return FileUtilities.IsImage(StorageKey); }
		}

		[Ignore]
		public bool IsVideo
		{
			get { return FileUtilities.IsVideo(StorageKey); }
		}

		[Ignore]
		public bool IsDocument
		{
			get { return FileUtilities.IsDocument(StorageKey); }
		}
		[Indexed]
		public int SyncID { get; set; }
	}
}
