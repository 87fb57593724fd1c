using System.IO;

namespace NorteNix.Pak
{
    /// <summary>
    /// A delegate that is invoked when the packing process has started or progresses
    /// </summary>
    public delegate void PakProgressEvent(object sender, PakProgressEventArgs args);

    /// <summary>
    /// Write packs the named files into the given stream in array order; the caller owns and closes
    /// that stream.
    /// </summary>
    public interface IPakWriter
    {
        /// <summary>
        /// Occurs when packing has started and progresses.
        /// </summary>
        event PakProgressEvent Progress;

        /// <summary>
        /// Writes the stream.
        /// </summary>
        void Write(Stream stream, string[] files);
    }
}
