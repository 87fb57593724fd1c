/*
 * Names what an upload carries: a frame (0) or file info (1).
 */
namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    public enum UploadObject
    {
        Frame,
        FileInfo
    }
}
