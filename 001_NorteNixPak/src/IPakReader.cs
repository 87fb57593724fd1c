using System.Collections.Generic;
using System.IO;

namespace NorteNix.Pak
{
    /// <summary>
    /// Open must be called before the other members; before that the entry list is empty and
    /// Filename is null.
    /// </summary>
    public interface IPakReader
    {
        /// <summary>
        /// Gets the name of the PAK file opened by this instance
        /// </summary>
        string Filename { get; }

        /// <summary>
        /// Opens a PAK file ready for reading
        /// </summary>
        void Open(string filename);

        /// <summary>
        /// Gets the list of files contained in the PAK
        /// </summary>
        IEnumerable<PakEntry> GetFiles();

        /// <summary>
        /// Gets the quantity of files held in the PAK
        /// </summary>
        int GetFileCount();

        /// <summary>
        /// Gets the specified file held within the PAK as a system generic stream
        /// </summary>
        Stream GetFile(string key);

        /// <summary>
        /// Determines whether the specified key exists.
        /// </summary>
        bool KeyExists(string key);
    }
}
