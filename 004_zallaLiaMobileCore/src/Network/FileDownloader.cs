/*
 * Downloads a URL synchronously through one shared HttpClient and returns the response body as a
 * stream. A non-success status disposes the response and throws a WebException with the numeric
 * code and reason. A timeout surfaces from HttpClient as TaskCanceledException and is rethrown as
 * a FileDownloaderException that holds the URL and the timeout in seconds.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace zallaLia.Mobile.Core.Network
{
    internal class FileDownloader : IFileDownloader
    {
        /// <summary>
        /// Seconds. It sets the client timeout and also appears in the exception message, so both
        /// stay in step.
        /// </summary>
        const int Timeout = 20;

        /// <summary>
        /// Static, so every FileDownloader instance shares one client and its connections.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(Timeout) };

        public FileDownloader()
        {
        }

        /// <summary>
        /// A plain GET; a status other than 2xx throws a WebException, no response within the
        /// timeout throws a FileDownloaderException.
        /// </summary>
        public Stream GetResponseStream(string url)
        {
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                // rather than buffered. The call blocks the calling thread until then.
                var response = Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, CancellationToken.None).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    response.Dispose();
                    // StatusCode and ReasonPhrase can still be read after Dispose, so the message
                    // keeps the server's answer.
                    throw new WebException($"Download of {url} failed: {(int)response.StatusCode} {response.ReasonPhrase}");
                }
                return response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
            }
            catch (TaskCanceledException)
            {
                throw new FileDownloaderException(url, Timeout);
            }
        }
    }

    public class FileDownloaderException : Exception
    {
        public string Url { get; private set; }
        public int Timeout { get; private set; }

        public FileDownloaderException(string url, int timeout)
        {
            Url = url;
            Timeout = timeout;
        }

        /// <summary>
        /// Built on each read from the stored fields. For example, a Url of x with Timeout 20 gives
        /// "Failed to download x in 20 seconds".
        /// </summary>
        public override string Message
        {
            get
            {
                return String.Format("Failed to download {0} in {1} seconds", Url, Timeout);
            }
        }
    }
}
