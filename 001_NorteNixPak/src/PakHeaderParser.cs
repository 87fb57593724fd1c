/*
 * Reads the allocation table at the start of a PAK stream into a list of entries and measures how
 * many bytes come before the first file body. GetInfo builds a single-use parser. The parser
 * rewinds the stream, checks the three-byte header tag, then feeds each byte through a small state
 * machine. A chr(2) byte closes the current token, and tokens cycle through name, offset and size,
 * adding one entry per size. A chr(1) byte closes the last token and ends the scan. The header
 * size includes that marker, so PakReader finds a body at HeaderSize plus the entry's offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NorteNix.Pak
{
    internal class PakHeaderParser
    {
        /// <summary>
        /// Bytes requested per Read while scanning. The marker may lie in any chunk, so scanning
        /// carries on across chunks until it is found or the stream ends.
        /// </summary>
        private const int ChunkSize = 1024;

        /// <summary>
        /// Which field the next completed token fills. The default, FileName, is where every parse
        /// starts.
        /// </summary>
        private enum Position
        {
            FileName,

            FileOffset,

            FileSize
        }

        private readonly Stream _stream;

        private readonly List<byte> _currentToken = new List<byte>();

        private Position _currentPosition;

        /// <summary>
        /// Counts the header tag plus every scanned table byte, including the closing chr(1). For a
        /// single entry "a.txt" with offset 0 and size 5, this gives 3 + 9 + 1 = 13.
        /// </summary>
        private int _headerSize;

        /// <summary>
        /// Entry being filled. It is added to the list and replaced only once its size token
        /// completes.
        /// </summary>
        private PakEntry _currentEntry = new PakEntry();

        private readonly List<PakEntry> _entries = new List<PakEntry>();

        public static  PakFileInfo GetInfo(Stream stream)
        {
            var headerParser = new PakHeaderParser(stream);
            // The scan finishes inside this call, so _headerSize is final by the time it is read
            // below.
            var entries = headerParser.GetAllocationTable().ToList();

            var fileInfo = new PakFileInfo
            {
                Entries = entries,
                EntryCount = entries.Count, 
                HeaderSize = headerParser._headerSize
            };

            return fileInfo;
        }

        private PakHeaderParser(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Gets the allocation table. The allocation table is the first entry in the PAK file
        /// </summary>
        private IEnumerable<PakEntry> GetAllocationTable()
        {
            // Rewinds first, so the parse reads from the start whatever the stream's current
            // position.
            _stream.Seek(0, SeekOrigin.Begin);
            AssertValidHeader();

            var block = new byte[ChunkSize];
            int read;
            while ((read = _stream.Read(block, 0, ChunkSize)) != 0)
            {
                var stop = false;

                // Only the bytes returned by this Read are scanned, so a short read never
                // exposes stale bytes from a previous chunk.
                for (var i = 0; i < read; i++)
                {
                    var b = block[i];
                    // Counted before the marker test so that the closing chr(1) itself is part of
                    // the header size.
                    _headerSize++;
                    if (b == PakFormat.BlockMarker)
                    {
                        // The chr(1) marker also ends the last entry's size token, which has no
                        // trailing chr(2).
                        ProcessEndOfToken();
                        stop = true;
                        break;
                    }

                    ProcessByte(b);
                }

                // If the stream ends before any chr(1), the loop exits when Read returns 0, and
                // only fully completed entries are returned.
                if (stop)
                {
                    break;
                }
            }

            return _entries;
        }

        /// <summary>
        /// Adds a byte to the current token
        /// </summary>
        private void ProcessByte(byte b)
        {
            if (b == PakFormat.InnerMarker)
            {
                ProcessEndOfToken();
                return;
            }

            _currentToken.Add(b);
        }

        /// <summary>
        /// Processes the End of Token marker
        /// </summary>
        private void ProcessEndOfToken()
        {
            // Each completed token moves from name to offset to size and back. An empty table
            // still closes once, which sets an empty key on an entry that is never added.
            switch (_currentPosition)
            {
                case Position.FileName:
                    _currentEntry.Key = GetBufferAsString();
                    _currentPosition = Position.FileOffset;
                    break;

                case Position.FileOffset:
                    _currentEntry.Offset = GetBufferAsLong();
                    _currentPosition = Position.FileSize;
                    break;

                case Position.FileSize:
                    _currentEntry.Size = GetBufferAsLong();
                    _entries.Add(_currentEntry);
                    _currentEntry = new PakEntry();
                    _currentPosition = Position.FileName;
                    break;
            }

            _currentToken.Clear();
        }

        /// <summary>
        /// Ensures the PAK header is as expected
        /// </summary>
        private void AssertValidHeader()
        {
            var headerLength = PakFormat.Header.Length;
            var headerBuffer = new byte[headerLength];
            _stream.Read(headerBuffer, 0, headerLength);

            // The tag is decoded as UTF-8 and compared exactly. A mismatch throws PakException
            // before any table byte is parsed.
            var readHeader = Encoding.UTF8.GetString(headerBuffer, 0, headerLength);
            _headerSize += headerLength;

            if (readHeader != PakFormat.Header)
            {
                var message = string.Format("Invalid PAK format header - expected {0} but got {1}", PakFormat.Header, readHeader);
                throw new PakException(message);
            }
        }

        /// <summary>
        /// Gets the buffer as a long value
        /// </summary>
        private long GetBufferAsLong()
        {
            var buffer = _currentToken.ToArray();
            var value = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            // Offsets and sizes are stored as decimal text. Convert.ToInt64 throws FormatException
            // for an empty or non-numeric token and OverflowException for a value beyond the long
            // range.
            var timestamp = Convert.ToInt64(value);

            return timestamp;
        }

        /// <summary>
        /// Gets the buffer as a string value
        /// </summary>
        private string GetBufferAsString()
        {
            var buffer = _currentToken.ToArray();
            var value = Encoding.UTF8.GetString(buffer, 0, buffer.Length);

            return value;
        }
    }
}
