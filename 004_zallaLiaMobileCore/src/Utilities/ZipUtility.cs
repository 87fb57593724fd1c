/*
 * Extracts the first entry of a zip archive, read through the MvvmCross file store, into an output
 * file in 4096-byte reads. ExtractProgress reports during the copy and once more at the end.
 * FileExtracted fires after every stream is closed. Any failure, including an archive with no
 * entries, comes out as an Exception whose inner exception holds the cause.
 */
using System;
using System.IO.Compression;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;

namespace zallaLia.Mobile.Core.Utilities
{
    public class ZipUtility : IZipUtility 
    {
        public event EventHandler<ExtractProgressEventArgs> ExtractProgress;
        public event EventHandler<FileExtractedEventArgs> FileExtracted;

        private readonly IMvxFileStore _fileStore;
        private const int _bufferSize = 4096;

        public ZipUtility (IMvxFileStore fileStore)
        {
            _fileStore = fileStore;
        }

        public void ExtractFileFromZip (string zipPath, string outputFilePath)
        {
            try 
            {                   
                using (var oldStream = _fileStore.OpenRead (zipPath)) 
                {
                    using (var archive = new ZipArchive (oldStream)) 
                    {
                        // Only the first entry is extracted; an empty archive leaves this null,
                        // and the Open call below then throws.
                        var indexEntry = archive.Entries.FirstOrDefault ();
                        long totalRead = 0;
                        using (var outputFile = _fileStore.OpenWrite (outputFilePath)) 
                        {   
                            using (var indexFile = indexEntry.Open ()) 
                            {
                                var buffer = new byte[_bufferSize];
                                int read;
                                // A report fires whenever totalRead reaches nextChunk, about every
                                // 1% of the entry. For example, 1,000,000 bytes gives chunks of
                                // 10,000, so with 4096-byte reads a report comes every second or
                                // third read. An entry under 100 bytes makes chunks 0, and then
                                // every read reports.
                                var chunks = (long)(indexEntry.Length / 100);
                                long nextChunk = 0;

                                do {
                                    if (totalRead >= nextChunk) {
                                        nextChunk += chunks;
                                        OnExtractProgress (totalRead, indexEntry.Length,
                                            string.Format ("Extracting file \"{0}\" to \"{1}\"...", indexEntry.Name, outputFilePath)
                                        );
                                    }
                                    read = indexFile.Read (buffer, 0, _bufferSize);
                                    totalRead += read;
                                    if (read > 0) {
                                        outputFile.Write (buffer, 0, read);
                                    }
                                }
                                while (read != 0);
                                // The final report passes totalRead as both values, so it always
                                // shows the copy as complete.
                                OnExtractProgress (totalRead, totalRead,
                                    string.Format ("Sucessfully extracted file \"{0}\" to \"{1}\".", indexEntry.Name, outputFilePath)
                                );
                            }
                        }
                    }
                }
                OnFileExtracted (outputFilePath);
            } catch (Exception e) {
                throw new Exception ("Error trying to unzip file.", e);
            }
        }
	
		void OnExtractProgress (long bytesRead, long bytesTotal, string progressText)
		{
			// The delegate is copied first so that an unsubscribe between the null check and the
			// call cannot leave it null.
			var handler = ExtractProgress;
			if (handler != null) {
				handler (this, new ExtractProgressEventArgs (bytesRead, bytesTotal, progressText));
			}
		}

		void OnFileExtracted (string outputFilePath)
		{
			var handler = FileExtracted;
			if (handler != null) {
				handler (this, new FileExtractedEventArgs (outputFilePath));
			}
		}
    }
}
