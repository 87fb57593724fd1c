/*
 * Opens a URL and hands back the response body as a Stream for the caller to read.
 */
using System.IO;

namespace zallaLia.Mobile.Core.Network
{
    public interface IFileDownloader
    {
        Stream GetResponseStream(string url);
    }
}
