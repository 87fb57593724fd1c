/*
 * Carries an error message as event data; it is set once in the constructor and is read-only from
 * outside afterwards.
 */
namespace zallaLia.Mobile.Core.Network.Uploading
{
    using System;

    public class UploadErrorEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public UploadErrorEventArgs(string message)
        {
            Message = message;
        }
    }
}
