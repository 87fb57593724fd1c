namespace zallaLia.Mobile.Core.RemoteApi.Uploading.Deprecated
{
    /// <summary>
    /// Represents a service request that is eventuall sent to
    /// the Record API to upload an audio or jpeg photo
    /// </summary>
    public class FileRequest : IFileUploadRequest
    {
        /// <summary>
        /// Credentials travel with each file request here, not with a shared upload header.
        /// </summary>
        public Credentials Credentials { get; set; }

        public FileType UploadType { get; set; }

        public FileType GetAttachmentType()
        {
            return UploadType;
        }

        public string FileData { get; set; }

        public int ProjectID { get; set; }
    }
}
