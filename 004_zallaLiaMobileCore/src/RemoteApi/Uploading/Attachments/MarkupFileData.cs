using System;

namespace zallaLia.Mobile.Core.RemoteApi.Uploading.Attachments
{
    /// <summary>
    /// Used when communicating markup attachment info
    /// to the upload service
    /// </summary>
    public class MarkupFileData
    {
        /// <summary>
        /// Cloud file storage key from Azure
        /// </summary>
        public string StorageKey { get; set; }

        /// <summary>
        /// The zallaLia RecordID of the markup
        /// </summary>
        public int RecordID { get; set; }

        /// <summary>
        /// The storage key of the parent image file
        /// </summary>
        public string ParentRecordFileStorageKey { get; set; }

        /// <summary>
        /// The UTC date time representing when the
        /// record was added
        /// </summary>
        public DateTime DateAdded { get; set; }
    }
}
