/*
 * Builds a PAK file from a list of files. It opens every input through the file adapter and
 * derives a key and offset for each. It then writes the header tag, the chr(2)-delimited
 * allocation table, a closing chr(1) and the file bodies in the same order. Offsets start at 0 and
 * accumulate the sizes, so they are relative to the end of the table, matching what
 * PakHeaderParser reads back. Progress is raised once after the table and once per body. Every
 * opened input is disposed when Write ends, including when it throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NorteNix.Pak
{
    public class PakWriter : IPakWriter
    {
        private readonly IFileAdapter _fileAdapter;

        public event PakProgressEvent Progress;
        
        /// <summary>
        /// Set per Write to the file count plus one. With 2 files, the events report 1/3 after the
        /// table, then 2/3 and 3/3.
        /// </summary>
        private int _workloadTotal;

        private int _workloadProcessed;

        public PakWriter(IFileAdapter fileAdapter)
        {
            _fileAdapter = fileAdapter;
        }

        public void Write(Stream stream, string[] files)
        {
            var inputStreams = new List<Stream>();
            try
            {
                var fileInfos = new List<PakEntry>();

                // One task per file body plus one for the allocation table
                _workloadTotal = files.Length + 1;

                long offset = 0;
                foreach (var filename in files)
                {
                    // Every input is opened and sized before anything is written, so a failure in
                    // this loop leaves the output stream untouched.
                    var fileStream = _fileAdapter.OpenFile(filename);
                    inputStreams.Add(fileStream);
                    var key = SanitiseKey(filename);
                    // Keys are compared after sanitising, so "x/a.txt" and "y/a.txt" collide as
                    // "a.txt" and the whole write is rejected.
                    if (fileInfos.Any(e => e.Key == key))
                    {
                        throw new ArgumentException("More than one file would be stored under the name '" + key + "'.", "files");
                    }
                    // Offsets accumulate the sizes, so files of 5 and 7 bytes get offsets 0 and 5.
                    fileInfos.Add(new PakEntry { Key = key, Offset = offset, Size = fileStream.Length });
                    offset += fileStream.Length;
                }

                var writer = new BinaryWriter(stream);

                // The first thing we do is write the DSO header so we can check a file is a valid PAK
                WriteString(writer, PakFormat.Header);

                // Write the allocation table
                WriteAllocationTable(writer, fileInfos);

                // Need a delimiter to close off the header table
                writer.Write(PakFormat.BlockMarker);

                // Write the allocated files
                WriteStreams(writer, inputStreams);
            }
            finally
            {
                // Streams opened before a failure are still disposed here. The output stream is
                // not disposed by this method.
                foreach (var inputStream in inputStreams)
                {
                    inputStream.Dispose();
                }
            }
        }

        private static string SanitiseKey(string key)
        {
            // Removing chr(1) and chr(2) keeps a key from being read back as a table delimiter.
            key = key.Replace(Convert.ToString((char)PakFormat.BlockMarker), string.Empty);
            key = key.Replace(Convert.ToString((char)PakFormat.InnerMarker), string.Empty);
            // Only the last path segment is kept, splitting on both slash styles, so
            // "dir\sub/a.txt" becomes "a.txt".
            key = key.Split(new char[]{'/', '\\'}).Last();

            return key;
        }

        /// <summary>
        /// Writes the allocation table
        /// </summary>
        private void WriteAllocationTable(BinaryWriter writer, IEnumerable<PakEntry> fileInfos)
        {
            // chr(2) goes between entries but not after the last one. The last size token is
            // closed by the chr(1) that Write adds after this method returns.
            var firstEntry = true;
            foreach (var fileInfo in fileInfos)
            {
                if (firstEntry)
                {
                    firstEntry = false;
                }
                else
                {
                    writer.Write(PakFormat.InnerMarker);
                }

                WriteString(writer, fileInfo.Key);
                writer.Write(PakFormat.InnerMarker);

                WriteString(writer, Convert.ToString(fileInfo.Offset));
                writer.Write(PakFormat.InnerMarker);

                // Offset and size are written as decimal digits, which never contain the chr(1) or
                // chr(2) marker bytes.
                WriteString(writer, Convert.ToString(fileInfo.Size));
            }

            ReportProgress();
        }

        /// <summary>
        /// Writes the queued streams
        /// </summary>
        private void WriteStreams(BinaryWriter writer, IEnumerable<Stream> streams)
        {
            var buffer = new byte[1024];

            foreach (var stream in streams)
            {
                int read;
                do
                {
                    read = stream.Read(buffer, 0, buffer.Length);
                    // Each input is copied until Read returns 0. The final pass writes zero bytes.
                    writer.Write(buffer, 0, read);
                }
                while (read != 0);

                ReportProgress();
            }
        }

        /// <summary>
        /// Writes a string to the stream
        /// </summary>
        private static void WriteString(BinaryWriter writer, string text)
        {
            // Writes raw UTF-8 bytes with no length prefix, which BinaryWriter.Write(string) would
            // add. The parser finds token boundaries by markers, not by lengths.
            writer.Write(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Counts a processed workload entry and raises the progress event
        /// </summary>
        private void ReportProgress()
        {
            // Counts the step even when no handler is attached, so later events still report the
            // correct position.
            _workloadProcessed++;
            if (Progress != null)
            {
                Progress(this, new PakProgressEventArgs(_workloadProcessed, _workloadTotal));
            }
        }
    }
}
