/*
 * Result of parsing a PAK header: the entries, their count, and the number of bytes before the
 * first file body.
 */
using System.Collections.Generic;

namespace NorteNix.Pak
{
    internal class PakFileInfo
    {
        public int HeaderSize { get; internal set; }

        public int EntryCount { get; internal set; }

        public IEnumerable<PakEntry> Entries { get; internal set; }
    }
}
