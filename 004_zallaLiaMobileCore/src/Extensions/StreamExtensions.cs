using System.IO;

namespace zallaLia.Mobile.Core.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Fixed 32 KB chunk size for each read.
        /// </summary>
        private static readonly int OptimumBufferSize = 32768;

        /// <summary>
        /// Stops when Read returns 0, and leaves neither stream closed or rewound.
        /// </summary>
        public static void CopyToStreamWithoutReadingDestination(this Stream source, Stream destination)
        {
            //copy from source into destination in chunks, without ever reading from destination.
            var buffer = new byte[OptimumBufferSize];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
            }
            //for us, reading and writing, it means the destination will automatically be at the end.
        }
    }
}
