/*
 * Form field names for upload parts. Each file part gets the prefix plus its index, so the first
 * one is FileInfo-0.
 */
namespace zallaLia.Mobile.Core.RemoteApi
{
    public class SyncConstants
    {
        public static readonly string UploadInfoKey = "UploadInformation";
        public static readonly string FrameRequestKey = "FrameRequest";
        public static readonly string FileRequestPrefix = "FileInfo-";
    }
}
