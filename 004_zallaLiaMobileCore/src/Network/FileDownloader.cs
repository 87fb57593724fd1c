using System;
using System.Threading;

namespace zallaLia.Mobile.Core.Network
{
    internal class FileDownloader : IFileDownloader
    {
        /// <summary>
        /// Timeout in seconds, matching the unit in the exception message.
        /// </summary>
        const int Timeout = 20;

        public FileDownloader()
        {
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
        /// Built from Url and Timeout, e.g. "Failed to download x in 20 seconds"; the base
        /// constructor gets no message.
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
