/*
 * Returns the final path segment of an absolute URI string, or an empty string otherwise.
 */
using System;

namespace zallaLia.Mobile.Core.Extensions
{
    public static class StringExtensions
    {
        public static string LastSegmentOfUri(this string stringUrl)
        {
            stringUrl = stringUrl ?? "";
            try
            {
                var url = new Uri(stringUrl);
                if (url.Segments.Length > 0)
                    return url.Segments[url.Segments.Length - 1];
                return "";
            }
            catch
            {
                // Null, relative and malformed strings make the Uri constructor throw and end
                // here.
                return "";
            }
        }

    }
}
