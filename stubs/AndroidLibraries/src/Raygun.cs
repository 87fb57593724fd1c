// Stand-in for Mindscape.Raygun4Net (Xamarin.Android): the client keeps every message it would send in Sent; nothing leaves the device.
using System;
using System.Collections;
using System.Collections.Generic;
using Mindscape.Raygun4Net.Messages;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        static RaygunClient _current;
        readonly List<RaygunMessage> _sent = new List<RaygunMessage>();

        public RaygunClient(string apiKey) { ApiKey = apiKey; }

        /// <summary>The attached client; a client without key until Attach is called.</summary>
        public static RaygunClient Current => _current ??= new RaygunClient(null);

        public string ApiKey { get; }
        public RaygunIdentifierMessage UserInfo { get; set; }

        /// <summary>Stand-in: the messages sent so far, oldest first.</summary>
        public IReadOnlyList<RaygunMessage> Sent { get { lock (_sent) return _sent.ToArray(); } }

        /// <summary>
        /// Builds only the error, tags and custom data; the real client also adds environment and
        /// client details before sending.
        /// </summary>
        public void Send(Exception exception, IList<string> tags, IDictionary userCustomData) => Send(new RaygunMessage
        {
            Details = new RaygunMessageDetails
            {
                Error = new RaygunErrorMessage { ClassName = exception.GetType().FullName, Message = exception.Message, StackTrace = exception.StackTrace },
                Tags = tags,
                UserCustomData = userCustomData
            }
        });

        /// <summary>
        /// Only stored here; the real client posts the message to the Raygun API.
        /// </summary>
        public void Send(RaygunMessage raygunMessage)
        {
            raygunMessage.Details ??= new RaygunMessageDetails();
            raygunMessage.Details.User ??= UserInfo;
            lock (_sent) _sent.Add(raygunMessage);
        }

        /// <summary>
        /// Runs synchronously here; the real client sends on a background thread.
        /// </summary>
        public void SendInBackground(RaygunMessage raygunMessage) => Send(raygunMessage);
    }
}

namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunMessage
    {
        public RaygunMessageDetails Details { get; set; }
    }

    public class RaygunMessageDetails
    {
        public RaygunErrorMessage Error { get; set; }
        public IList<string> Tags { get; set; }
        public IDictionary UserCustomData { get; set; }
        public RaygunIdentifierMessage User { get; set; }
    }

    public class RaygunErrorMessage
    {
        public string ClassName { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }

    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user) { Identifier = user; }
        public string Identifier { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
    }
}
