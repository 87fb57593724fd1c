/*
 * Splits a byte stream into objects, using byte 2 as the separator and byte 4 as the end marker,
 * and hands each non-empty object to Processor. Process reads up to 1024 bytes at a time into
 * _messageBuffer. Whenever a read contains a marker, or the stream ends,
 * ProcessWholeObjectsInStream emits every complete object and leaves any partial tail for the next
 * read. Failures are reported through Error and a clean finish through WholeStreamProcessed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public class ObjectStream
    {
        private const int LocalBufferSize = 1024;
        private const byte Separator = 2;
        private const byte StreamEnd = 4;
        private readonly Stream _stream;
        private bool _isProcessing;
        private List<byte> _currentMessageBufferChunk = new List<byte>(10240);
        /// <summary>
        /// Holds bytes that have been read but not yet consumed; after each processing pass it
        /// holds only the unfinished object that follows the last marker.
        /// </summary>
        private List<byte> _messageBuffer;
        private IEnumerable<byte> bytes = new byte[LocalBufferSize];
        private bool _error;
        private bool _forceStop;
        private readonly List<byte> _currentBuffer = new List<byte>(4096);

        /// <summary>
        /// Must be set before Process runs; otherwise the first emitted object fails and the
        /// failure is reported through Error.
        /// </summary>
        public IObjectStreamProcessor Processor { get; set; }

        public delegate void ObjectStreamErrorEvent(ObjectStream objectStream, ObjectStreamErrorArgs args);

        public event ObjectStreamErrorEvent Error;

        public delegate void StreamProcessedSuccessfullyEvent();

        public event StreamProcessedSuccessfullyEvent WholeStreamProcessed;
        private byte[] _bufferArray;

        public ObjectStream(Stream stream)
        {
            _stream = stream;
        }

        public void Process()
        {
            // The check and the throw sit before the try, so a second concurrent call gets this
            // exception directly rather than through Error.
            if (_isProcessing)
            {
                throw new InvalidOperationException("This stream is already being processed!");
            }
            _isProcessing = true;
            try
            {
                var localBuffer = new byte[LocalBufferSize];
                _messageBuffer = new List<byte>(10240);
                int numBytesRead;
                var endMarkerReached = false;
                do
                {
                    var shouldProcess = false;
                    numBytesRead = _stream.Read(localBuffer, 0, LocalBufferSize);

                    bytes = localBuffer.Take(numBytesRead);
                    foreach (var b in bytes)
                    {
                        if (b == Separator || b == StreamEnd)
                        {
                            shouldProcess = true;
                        }
                        if (b == StreamEnd)
                        {
                            endMarkerReached = true;
                            // The end marker must be the last byte of the current read: a read
                            // ending in 4 passes, while a read with 4 followed by 5 throws, which
                            // is reported through Error.
                            if (bytes.Last() != StreamEnd)
                            {
                                throw new InvalidOperationException("We have recieved an end byte in the incorrect location.");
                            }
                        }
                        _messageBuffer.Add(b);
                    }

                    // A zero-byte read means the stream is exhausted, so a final pass runs even
                    // without a new marker.
                    if (shouldProcess || numBytesRead == 0)
                    {
                        ProcessWholeObjectsInStream();
                    }

                    // Returning here skips WholeStreamProcessed, because a stop requested during
                    // processing ends the read loop early.
                    if (_forceStop)
                    {
                        return;
                    }
                }
                while (numBytesRead > 0);

                if (!endMarkerReached)
                {
                    throw new InvalidOperationException("Reached the end of the stream without encountering the end marker!");
                }
            }
            catch (Exception exception)
            {
                _error = true;
                // Any failure, including a null Processor, lands here; setting _error keeps
                // WholeStreamProcessed from being raised below.
                ForceStop();
                if (Error != null)
                {
                    Error(this, new ObjectStreamErrorArgs(exception));
                }
            }
            finally
            {
                _isProcessing = false;
            }

            if (!_error && !_forceStop && WholeStreamProcessed != null)
            {
                WholeStreamProcessed();
            }
        }

        private void ProcessWholeObjectsInStream()
        {
            int i = 0;
            _currentBuffer.Clear();
            // A copy is iterated because _messageBuffer is shortened with RemoveRange inside the
            // loop, and modifying a List while enumerating it throws.
            _currentMessageBufferChunk.Clear();
            foreach (var b in _messageBuffer)
            {
                _currentMessageBufferChunk.Add(b);
            }
            foreach (var b in _currentMessageBufferChunk)
            {
                // i counts bytes since the previous marker, including the current one, so
                // RemoveRange(0, i) drops exactly the emitted object and its marker; for example,
                // [7,8,2,9] emits [7,8], removes 3 bytes and leaves [9].
                i++;
                if ((b == Separator || b == StreamEnd))
                {
                    _bufferArray = new byte[_currentBuffer.Count];
                    for (int j = 0; j < _currentBuffer.Count; j++)
                    {
                        _bufferArray[j] = (byte) _currentBuffer[j];
                    }
                    // Adjacent markers produce zero-length objects, which are skipped but still
                    // removed from the buffer.
                    if (_bufferArray.Length != 0)//removes empty objects
                    {
                        if (_forceStop)
                        {
                            return;
                        }

                        Processor.ProcessBytes(_bufferArray);
                    }

                    _currentBuffer.Clear();
                    _messageBuffer.RemoveRange(0, i);
                    i = 0;
                }
                else
                {
                    if (_forceStop)
                    {
                        return;
                    }

                    _currentBuffer.Add(b);
                }
            }
        }

        /// <summary>
        /// Only sets a flag; the read loop checks it after each read and the processing pass checks
        /// it per byte, so a stop takes effect at the next check and does not interrupt a blocking
        /// Read.
        /// </summary>
        public void ForceStop()
        {
            _forceStop = true;
        }
    }
}
