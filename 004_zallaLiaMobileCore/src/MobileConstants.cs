/*
 * Groups app-wide constants: error-reporting API keys, thumbnail file-name prefixes and
 * longest-side limits per ThumbnailSize, and image settings.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Utilities;

namespace zallaLia.Mobile.Core
{
    public class MobileConstants
    {
        public static class Raygun
        {
            public static readonly string LiveApiKey  = "YOUR_RAYGUN_LIVE_API_KEY";

			public static readonly string DebugApiKey = "YOUR_RAYGUN_DEBUG_API_KEY";
        }

        public static class Thumbnails
        {
            /// <summary>
            /// Both lookups index a dictionary directly. Only Large and Standard are mapped, so any
            /// other ThumbnailSize value throws KeyNotFoundException.
            /// </summary>
            public static string GetThumbnailPrefix(ThumbnailSize size)
            {
                return PrefixDictionary[size];
            }

            public static int GetLongestAllowedSideForSize(ThumbnailSize size)
            {
                return SizeDictionary[size];
            }

            private static readonly Dictionary<ThumbnailSize, string> PrefixDictionary = new Dictionary<ThumbnailSize, string>
            {
                { ThumbnailSize.Large, "LargeThumbnail-" },
                { ThumbnailSize.Standard, "thumbnail-" }
            };

            private static readonly Dictionary<ThumbnailSize, int> SizeDictionary = new Dictionary<ThumbnailSize, int>
            {
                {ThumbnailSize.Large, 480},
                {ThumbnailSize.Standard, 100}
            };

            /// <summary>
            /// These repeat the values in SizeDictionary (100 and 480). A change to one must be
            /// matched in the other, or the two ways of reading the limit disagree.
            /// </summary>
            public static readonly int StandardThumbnailLongestSide = 100;
            public static readonly int LargeThumbailLongestSide = 480;
        }

        public static class Images
        {
            public static readonly int MinimumSideLengthForImage = 960;
            /// <summary>
            /// JPEG encoding quality on the usual 0 to 100 scale.
            /// </summary>
            public static readonly int JpgQuality = 75;
        }
    }
}
