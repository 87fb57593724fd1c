using System;
using System.IO;
using System.Linq;

namespace zallaLia.Mobile.Core.Utilities
{
    /// <summary>
    /// Sorts attachment files by extension into images, videos and documents, and names their
    /// thumbnails.
    /// </summary>
    public static class FileUtilities
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
        private static readonly string[] VideoExtensions = { ".mp4", ".3gp", ".mov", ".m4v" };
        private static readonly string[] DocumentExtensions = { ".doc", ".docx", ".pdf", ".xls", ".xlsx" };

        public static bool IsImage(string fileName) => HasExtension(fileName, ImageExtensions);

        public static bool IsVideo(string fileName) => HasExtension(fileName, VideoExtensions);

        public static bool IsDocument(string fileName) => HasExtension(fileName, DocumentExtensions);

        /// <summary>
        /// The extension with its dot, for example ".docx"; empty when there is none.
        /// </summary>
        public static string GetExtension(string fileName) => Path.GetExtension(fileName ?? "");

        /// <summary>
        /// The thumbnail key is the size's prefix followed by the file's storage key.
        /// </summary>
        public static string GenerateThumbnailKeyFromStorageKey(ThumbnailSize size, string storageKey)
            => MobileConstants.Thumbnails.GetThumbnailPrefix(size) + storageKey;

        private static bool HasExtension(string fileName, string[] extensions)
            => fileName != null && extensions.Contains(GetExtension(fileName), StringComparer.OrdinalIgnoreCase);
    }
}
