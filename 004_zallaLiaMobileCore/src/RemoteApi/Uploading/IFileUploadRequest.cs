/*
 * An upload request reports its FileType through a method and carries its file data as a string.
 */
namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    public interface IFileUploadRequest
    {
        FileType GetAttachmentType();
        string FileData { get; set; }
    }
}
