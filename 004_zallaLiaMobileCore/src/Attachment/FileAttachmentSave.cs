/*
 * Copies an attachment stream into a file through the IMvxFileStore resolved from the Mvx
 * container, 4096 bytes at a time.
 */
using System;
using System.IO;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;

namespace zallaLia.Mobile.Core.Attachment
{
    internal class FileAttachmentSave : IFileAttachmentSave
    {
        private const int ChunkSize = 4096;

        public void SaveAttachment(Stream data, string filename)
        {
            var fileStore = Mvx.Resolve< IMvxFileStore >();

            fileStore.WriteFile(filename, (System.Action<Stream>) (streamToDisk =>
                {
                    var buffer = new byte[ ChunkSize ];

                    int amountRead;

                    do
                    {
                        // Reading stops when Read returns 0; that last pass writes zero bytes. The
                        // source stream is read from its current position and is not closed here.
                        amountRead = data.Read(buffer, 0, ChunkSize);

                        streamToDisk.Write(buffer, 0, amountRead);
                    } while (amountRead != 0);
                }));
        }
    }
}
