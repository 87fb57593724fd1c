/*
 * One stored file: its key, byte size, and body offset counted from the end of the allocation
 * table.
 */
namespace NorteNix.Pak
{
    public class PakEntry
    {
        public string Key { get; internal set; }

        public long Offset { get; internal set; }

        public long Size { get; set; }
    }
}
