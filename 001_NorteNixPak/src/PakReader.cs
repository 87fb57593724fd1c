using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorteNix.Pak
{
    public class PakReader : IPakReader
    {
        private readonly IFileAdapter _fileAdapter;

        private int _headerSize;

        public PakReader(IFileAdapter fileAdapter)
        {
            _fileAdapter = fileAdapter;
        }

        /// <summary>
        /// The files held in this instance of the PAK file
        /// </summary>
        private Dictionary<string, PakEntry> _entries = new Dictionary<string, PakEntry>();

        /// <summary>
        /// Gets the PAK file name that this instance represents
        /// </summary>
        public string Filename { get; private set; }

        public void Open(string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }

            Filename = filename;

            Stream inputStream;
            try
            {
                inputStream = _fileAdapter.OpenFile(filename);
            }
            catch (Exception e)
            {
                throw new PakException(string.Format("Failed to open {0} - {1}", filename, e.Message), e);
            }

            using (inputStream)
            {
                var fileInfo = PakHeaderParser.GetInfo(inputStream);
                // ToDictionary throws if two entries share a key, which happens when packed paths end
                // in the same file name.
                _entries = fileInfo.Entries.ToDictionary(entry => entry.Key);
                _headerSize = fileInfo.HeaderSize;
            }
        }

        /// <summary>
        /// Gets the list of files in the PAK file
        /// </summary>
        public IEnumerable<PakEntry> GetFiles()
        {
            return _entries.Values;
        }

        /// <summary>
        /// Gets the number of files in the PAK file
        /// </summary>
        public int GetFileCount()
        {
            return _entries.Count;
        }

        /// <summary>
        /// Gets the data of a given file within the PAK as a stream
        /// </summary>
        public Stream GetFile(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // An unknown key throws KeyNotFoundException; use KeyExists first.
            var file = _entries[key];
            // Each call opens a new stream over the archive, which the returned slice wraps;
            // disposing the slice does not close it.
            var fs = _fileAdapter.OpenFile(Filename);

            fs.Seek(file.Offset + _headerSize, SeekOrigin.Begin);
            // Offsets are relative to the end of the table, so the header size is added;
            // Convert.ToInt32 throws for positions beyond int range.
            var stream = new StreamSlice(fs, Convert.ToInt32(file.Offset + _headerSize), Convert.ToInt32(file.Size));
            return stream;
        }

        /// <summary>
        /// Whether the PAK file contains the key
        /// </summary>
        public bool KeyExists(string key)
        {
            return _entries.ContainsKey(key);
        }
    }
}
