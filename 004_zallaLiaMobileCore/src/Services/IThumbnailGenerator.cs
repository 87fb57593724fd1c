/*
 * Declares one method that takes a thumbnail size and a storage key and returns a string.
 */
using zallaLia.Mobile.Core.Utilities;

namespace zallaLia.Mobile.Core.Services
{
    public interface IThumbnailGenerator
    {
        string GenerateAndSaveThumbnail(ThumbnailSize size, string storageKey);
    }
}
