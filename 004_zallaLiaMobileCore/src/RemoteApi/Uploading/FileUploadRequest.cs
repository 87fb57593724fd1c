/*
 * Describes one attachment to upload: its type, storage key, file name and client record ID. The
 * raw bytes are held in a Stream.
 */
using System.IO;
using Newtonsoft.Json;

namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    public class FileUploadRequest : IFileUploadRequest
    {
        public FileType AttachmentType { get; set; }

        public FileType GetAttachmentType()
        {
            return AttachmentType;
        }

        public string FileData { get; set; }
        public string StorageKey { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// Kept out of the JSON because the stream's bytes are written as their own multipart part
        /// after this object's JSON part.
        /// </summary>
        [JsonIgnore]
        public Stream Stream { get; set; }

        public int ClientRecordID { get; set; }
    }
}
