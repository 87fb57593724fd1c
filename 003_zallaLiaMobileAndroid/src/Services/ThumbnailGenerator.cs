/*
 * Derives a thumbnail storage key from the size and source key, writes the resized image under
 * that key through the image helper, and returns the new key.
 */
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Utilities;

using static zallaLia.Mobile.Core.Utilities.FileUtilities;

namespace zallaLia.Mobile.Android.Services
{
    public class ThumbnailGenerator : IThumbnailGenerator
    {
        public string GenerateAndSaveThumbnail(ThumbnailSize size, string storageKey)
        {
            var thumbnailStorageKey = GenerateThumbnailKeyFromStorageKey(size, storageKey);

            ImageHelper.ResizeAndSaveImage(size, storageKey, thumbnailStorageKey);

            return thumbnailStorageKey;
        }
    }
}
