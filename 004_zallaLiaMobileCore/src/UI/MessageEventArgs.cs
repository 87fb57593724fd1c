/*
 * Event data carrying a message and a title.
 */
using System;

namespace zallaLia.Mobile.Core.UI
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; set; }

        public string Title { get; set; }

        public MessageEventArgs()
        {
        }

        public MessageEventArgs(string message)
        {
            Message = message;
            // Callers that pass only a message get this fixed title, while the parameterless
            // constructor leaves both properties null.
            Title = "zallaLia";
        }

        public MessageEventArgs(string message, string title)
        {
            Message = message;
            Title = title;
        }
    }
}
