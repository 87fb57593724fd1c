/*
 * Accepts raw bytes from an object stream for processing, one byte array per call.
 */
using zallaLia.Mobile.Core.Network.ObjectStreaming;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public interface IObjectStreamProcessor
    {
        void ProcessBytes(byte[] bytes);
    }
}
