/*
 * An exception type that adds no members of its own to Exception, only forwarding constructors.
 */
using System;

namespace NorteNix.Pak
{
    public class PakException : Exception
    {
        public PakException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public PakException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
