using System;

namespace NorteNix.Pak
{
    /// <summary>
    /// Progress counts whole tasks, not bytes: one per file body plus one for the allocation table.
    /// </summary>
    public class PakProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the total count.
        /// </summary>
        /// <value>
        /// The total.
        /// </value>
        public int Total { get; private set; }

        /// <summary>
        /// Gets the processed count.
        /// </summary>
        /// <value>
        /// The processed.
        /// </value>
        public int Processed { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PakProgressEventArgs"/> class.
        /// </summary>
        /// <param name="processed">The processed.</param>
        /// <param name="total">The total.</param>
        public PakProgressEventArgs(int processed, int total)
        {
            this.Processed = processed;
            this.Total = total;
        }
    }
}
