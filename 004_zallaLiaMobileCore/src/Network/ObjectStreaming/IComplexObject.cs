/*
 * Marks a streamed object by its Body text and a Processed flag, and declares a delegate for
 * database-write errors.
 */
using System;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public delegate void DatabaseWriteException(object sender, String message);

    public interface IComplexObject
    {
        string Body { get; set; }
        bool Processed { get; set; }
    }
}
