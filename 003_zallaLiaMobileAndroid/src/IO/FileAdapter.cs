using System.IO;
using NorteNix.Pak;

namespace zallaLia.Mobile.Android.IO
{
    /// <summary>
    /// Opens plan archives for the pak reader by their native path, as a seekable file stream.
    /// </summary>
    public class FileAdapter : IFileAdapter
    {
        public Stream OpenFile(string filename)
        {
            return File.OpenRead(filename);
        }
    }
}
