/*
 * Result of a file upload: a success flag and any error message.
 */
namespace zallaLia.Mobile.Core.RemoteApi.Uploading.Deprecated
{
    public class FileUploadResponse
    {
        public bool UploadSuccessful { get; set; }

        public string ErrorMessage { get; set; }
    }
}
