namespace zallaLia.Mobile.Core.Services.Sync
{
    /// <summary>
    /// An item that a file sync service uploads.
    /// </summary>
    public interface IUploadModel
    {
    }
}
