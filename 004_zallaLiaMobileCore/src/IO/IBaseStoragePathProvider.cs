/*
 * Gives the platform storage roots as strings: the base, common and side-load paths.
 */
namespace zallaLia.Mobile.Core.IO
{
    public interface IBaseStoragePathProvider
    {
        string GetBaseStoragePath();
        string GetCommonStoragePath();
        string GetSideLoadStoragePath();
    }
}
