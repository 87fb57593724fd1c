/*
 * Stores a signature file attached to a RecordField through FieldID as a SQLite row, holding a
 * StorageKey, FileSize and DateTime. It also holds client-side URLs, a download flag and the
 * signing user's SyncID. RecordField resolves lazily from FieldID; User resolves from UserSyncID.
 */
using System;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Network.ObjectStreaming;

namespace zallaLia.Mobile.Core.Data.Records
{
	[IgnoreServerProperty("Uploaded")]
	[IgnoreServerProperty("AttachmentSizeVersion")]
	[IgnoreServerProperty("UserID")]
	public class RecordFieldSignature : IRecord, ISyncObject, IFileAttachment, IComplexObjectChild
	{

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ClientSideOnly]
        public string Url { get; set; }

        public string StorageKey { get; set; }

        [ClientSideOnly]
        public string ThumbnailUrl { get; set; }

        [ClientSideOnly]
        public string LargeThumbnailUrl { get; set; }

        public long FileSize { get; set; }

        [ClientSideOnly]
        public bool IsDownloaded { get; set; }

        public DateTime DateTime { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed, ForeignKey(typeof(RecordField)), SyncForeignKey(typeof(RecordField))]
        public int FieldID { get; set; }

        [Ignore]
        public RecordField RecordField
        {
            get { return LazyLoader.Getter<RecordFieldSignature, RecordField>(this, model => (int?)model.FieldID); }
        }

        /// <summary>
        /// Client-side only and indexed; it is the only key used to find User below.
        /// </summary>
        [Indexed, ClientSideOnly]
        public int UserSyncID { get; set; }

        [Ignore]
        public ProjectUser User
        {
            // Finds the user by matching the UserSyncID property against this value, not by a
            // primary-key ID as the RecordField link does.
            get { return LazyLoader.PropertyGetter<ProjectUser>("UserSyncID", UserSyncID); }
        }
        [Indexed]
		public int SyncID { get; set; }
	}
}
