/*
 * Round-trips two tiles through the pak writer and reader, using an in-memory file adapter in
 * place of disk. The writer reads each source file by name from the adapter, and the resulting pak
 * is stored back into the adapter for the reader to open. The test checks the file count, the
 * keys, exact bytes and the progress events, and a second test checks that a non-pak file and a
 * missing file are both refused.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NorteNix.Pak;
using Xunit;

namespace zallaLia.Tests.Libraries
{
    public class PakTests
    {
        /// <summary>Files held in memory by name, as the app's adapter holds them on disk.</summary>
        private class MemoryFileAdapter : IFileAdapter
        {
            /// <summary>
            /// The bytes of each file, keyed by the name passed to OpenFile.
            /// </summary>
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

            public Stream OpenFile(string filename)
            {
                // A read-only stream over the stored bytes; the dictionary indexer throws for a
                // name that is not stored.
                return new MemoryStream(Files[filename], false);
            }
        }

        [Fact]
        public void TilesWrittenByThePakWriterComeBackByteForByte()
        {
            var adapter = new MemoryFileAdapter();
            // 3000 bytes cycling through the values 0 to 250, far larger than the second tile.
            adapter.Files["tiles/0-0-0.png"] = Enumerable.Range(0, 3000).Select(i => (byte)(i % 251)).ToArray();
            adapter.Files["tiles/1-0-1.png"] = Encoding.UTF8.GetBytes("second tile");
            var progress = new List<int>();
            var writer = new PakWriter(adapter);
            // Collects the Processed value of each progress event in order.
            writer.Progress += (sender, args) => progress.Add(args.Processed);

            using (var pak = new MemoryStream())
            {
                writer.Write(pak, new[] { "tiles/0-0-0.png", "tiles/1-0-1.png" });
                adapter.Files["plan.pak"] = pak.ToArray();
            }

            var reader = new PakReader(adapter);
            reader.Open("plan.pak");

            Assert.Equal(2, reader.GetFileCount());
            // Keys hold only the file name: the folder part of the source path is dropped.
            Assert.True(reader.KeyExists("1-0-1.png"));
            Assert.False(reader.KeyExists("tiles/1-0-1.png"));
            foreach (var key in new[] { "0-0-0.png", "1-0-1.png" })
            {
                using (var tile = reader.GetFile(key))
                using (var copy = new MemoryStream())
                {
                    tile.CopyTo(copy);
                    // The stored tile is looked up again under its full source path to compare the
                    // bytes.
                    Assert.Equal(adapter.Files["tiles/" + key], copy.ToArray());
                }
            }
            // Progress is reported three times for the two files, with Processed values 1, 2 and
            // 3.
            Assert.Equal(new[] { 1, 2, 3 }, progress);
        }

        [Fact]
        public void AFileThatIsNotAPakIsRefused()
        {
            var adapter = new MemoryFileAdapter();
            adapter.Files["photo.png"] = Encoding.UTF8.GetBytes("PNG not a pak");

            // Both a file without pak content and a name the adapter does not hold end in a
            // PakException from Open.
            Assert.Throws<PakException>(() => new PakReader(adapter).Open("photo.png"));
            Assert.Throws<PakException>(() => new PakReader(adapter).Open("missing.pak"));
        }
    }
}
