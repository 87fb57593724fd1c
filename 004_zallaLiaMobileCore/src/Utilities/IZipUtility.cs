/*
 * Declares extraction of one file from a zip to an output path, reporting through progress and
 * file-extracted events.
 */
using System;

namespace zallaLia.Mobile.Core.Utilities
{
    public interface IZipUtility
    {
        event EventHandler<ExtractProgressEventArgs> ExtractProgress;
        event EventHandler<FileExtractedEventArgs> FileExtracted;
        void ExtractFileFromZip(string zipPath, string outputFilePath);

    }
}
