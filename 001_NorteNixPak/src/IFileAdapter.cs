/*
 * Supplies PakReader and PakWriter with a stream for a named file.
 */
using System.IO;

namespace NorteNix.Pak
{
    public interface IFileAdapter
    {
        Stream OpenFile(string filename);
    }
}
