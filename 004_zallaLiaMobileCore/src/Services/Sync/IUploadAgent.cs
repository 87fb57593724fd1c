namespace zallaLia.Mobile.Core.Services.Sync
{
    /// <summary>
    /// The owner of an upload, on whose behalf a file sync service sends an item.
    /// </summary>
    public interface IUploadAgent
    {
    }
}
