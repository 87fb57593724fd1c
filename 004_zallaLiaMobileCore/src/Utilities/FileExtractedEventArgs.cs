/*
 * Event data carrying the path of one extracted output file, which can be set only through the
 * constructor.
 */
using System;

namespace zallaLia.Mobile.Core.Utilities
{
    public class FileExtractedEventArgs : EventArgs
    {
        public string OutputFilePath { get; private set; }

        public FileExtractedEventArgs(string outputFilePath)
        {
            OutputFilePath = outputFilePath;
        }
    }
}
