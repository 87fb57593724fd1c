namespace NorteNix.Pak
{
    /// <summary>
    /// The PAK file layout is as follows:
    /// The first 3 bytes create a header tag.
    /// This is followed by an allocation table.
    /// The allocation table is a list of filenames, offset and size (the offset is relative to the end of the allocation table)
    /// All attributes of the allocation table are delimited with a chr(2) marker.
    /// The allocation table is closed by a chr(1) marker, after which the file bodies follow.
    /// </summary>
    internal class PakFormat
    {
        /// <summary>
        /// The PAK file header
        /// </summary>
        public const string Header = "DSO";

        /// <summary>
        /// End of allocation table marker
        /// </summary>
        public const byte BlockMarker = 1;

        /// <summary>
        /// The inner block marker
        /// </summary>
        public const byte InnerMarker = 2;
    }
}
