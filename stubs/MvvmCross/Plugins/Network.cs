// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Plugins.Network): rest and JSON clients over HttpClient, and reachability.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.Network.Reachability;
using Cirrious.MvvmCross.Plugins.Network.Rest;

namespace Cirrious.MvvmCross.Plugins.Network.Reachability
{
    public interface IMvxReachability
    {
        bool IsHostReachable(string host);
    }

    /// <summary>As on the device: the answer is whether a network connection is up; the host is not looked up.</summary>
    public class MvxReachability : IMvxReachability
    {
        public bool IsHostReachable(string host)
            => NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
    }
}

namespace Cirrious.MvvmCross.Plugins.Network.Rest
{
    /// <summary>
    /// This interface is empty, and the CancellationTokenSource behind the handle is never
    /// cancelled, so a request cannot be stopped once sent, unlike MvvmCross, where Abort cancels
    /// it.
    /// </summary>
    public interface IMvxAbortable
    {
    }

    public class MvxRestRequest
    {
        public MvxRestRequest(string url, string verb = "GET", string accept = "application/json")
            : this(new Uri(url), verb, accept)
        {
        }

        public MvxRestRequest(Uri uri, string verb = "GET", string accept = "application/json")
        {
            Uri = uri;
            Verb = verb;
            Accept = accept;
            Headers = new Dictionary<string, string>();
        }

        public Uri Uri { get; set; }
        public string Verb { get; set; }
        public string Accept { get; set; }
        public string ContentType { get; set; }
        public Dictionary<string, string> Headers { get; set; }

        public virtual bool NeedsRequestStream => false;

        public virtual void ProcessRequestStream(Stream stream)
        {
        }
    }

    public class MvxJsonRestRequest<T> : MvxRestRequest where T : class
    {
        public MvxJsonRestRequest(string url, string verb = "POST", string accept = "application/json")
            : base(url, verb, accept)
        {
            ContentType = "application/json";
        }

        public T Body { get; set; }

        public override bool NeedsRequestStream => Body != null;

        public override void ProcessRequestStream(Stream stream)
        {
            var text = Mvx.Resolve<IMvxJsonConverter>().SerializeObject(Body);
            var bytes = new UTF8Encoding(false).GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class MvxStreamRestRequest : MvxRestRequest
    {
        private readonly Action<Stream> _streamWriteAction;

        public MvxStreamRestRequest(string url, Action<Stream> streamWriteAction, string verb = "POST", string accept = "application/json")
            : base(url, verb, accept)
        {
            _streamWriteAction = streamWriteAction;
            ContentType = "application/octet-stream";
        }

        public override bool NeedsRequestStream => true;

        public override void ProcessRequestStream(Stream stream) => _streamWriteAction(stream);
    }

    public class MvxRestResponse
    {
        public HttpStatusCode StatusCode { get; set; }
    }

    public class MvxStreamRestResponse : MvxRestResponse
    {
        public Stream Stream { get; set; }
    }

    public class MvxDecodedRestResponse<T> : MvxRestResponse
    {
        public T Result { get; set; }
    }

    public interface IMvxRestClient
    {
        IMvxAbortable MakeRequest(MvxRestRequest restRequest, Action<MvxStreamRestResponse> successAction, Action<Exception> errorAction);
    }

    public interface IMvxJsonRestClient
    {
        IMvxAbortable MakeRequestFor<T>(MvxRestRequest restRequest, Action<MvxDecodedRestResponse<T>> successAction, Action<Exception> errorAction);
    }

    /// <summary>
    /// Sends on a background thread and answers through the callbacks. A non-2xx answer, a
    /// failed connection or a timeout reaches the error callback as a WebException. The response
    /// stream stays open until the success callback returns.
    /// </summary>
    public class MvxRestClient : IMvxRestClient
    {
        private static readonly HttpClient Client = new HttpClient();

        public IMvxAbortable MakeRequest(MvxRestRequest restRequest, Action<MvxStreamRestResponse> successAction, Action<Exception> errorAction)
        {
            var abortable = new Abortable();
            Task.Run(async () =>
            {
                HttpResponseMessage response;
                try
                {
                    response = await SendAsync(restRequest, abortable.Token);
                }
                catch (Exception exception)
                {
                    errorAction(exception);
                    return;
                }
                using (response)
                using (var stream = await response.Content.ReadAsStreamAsync())
                    successAction(new MvxStreamRestResponse { StatusCode = response.StatusCode, Stream = stream });
            });
            return abortable;
        }

        private static async Task<HttpResponseMessage> SendAsync(MvxRestRequest restRequest, CancellationToken token)
        {
            var message = new HttpRequestMessage(new HttpMethod(restRequest.Verb), restRequest.Uri);
            if (restRequest.Accept != null)
                message.Headers.Accept.ParseAdd(restRequest.Accept);
            foreach (var header in restRequest.Headers)
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            if (restRequest.NeedsRequestStream)
            {
                message.Content = new WriterContent(restRequest.ProcessRequestStream);
                if (restRequest.ContentType != null)
                    message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(restRequest.ContentType);
            }

            HttpResponseMessage response;
            try
            {
                response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
            }
            catch (HttpRequestException e)
            {
                throw new WebException(e.Message, e, WebExceptionStatus.ConnectFailure, null);
            }
            catch (TaskCanceledException e)
            {
                throw new WebException("The operation has timed out.", e, token.IsCancellationRequested ? WebExceptionStatus.RequestCanceled : WebExceptionStatus.Timeout, null);
            }
            if (!response.IsSuccessStatusCode)
            {
                var status = (int)response.StatusCode;
                response.Dispose();
                throw new WebException($"The remote server returned an error: ({status}) {response.ReasonPhrase}.", null, WebExceptionStatus.ProtocolError, null);
            }
            return response;
        }

        private class WriterContent : HttpContent
        {
            private readonly Action<Stream> _write;

            public WriterContent(Action<Stream> write)
            {
                _write = write;
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                _write(stream);
                return Task.CompletedTask;
            }

            protected override bool TryComputeLength(out long length)
            {
                length = -1;
                return false;
            }
        }

        private class Abortable : IMvxAbortable
        {
            private readonly CancellationTokenSource _source = new CancellationTokenSource();

            public CancellationToken Token => _source.Token;
        }
    }

    /// <summary>Reads the answer as JSON through the registered IMvxJsonConverter.</summary>
    public class MvxJsonRestClient : MvxRestClient, IMvxJsonRestClient
    {
        public IMvxAbortable MakeRequestFor<T>(MvxRestRequest restRequest, Action<MvxDecodedRestResponse<T>> successAction, Action<Exception> errorAction)
        {
            return MakeRequest(restRequest, response =>
            {
                T result;
                try
                {
                    using (var reader = new StreamReader(response.Stream))
                        result = Mvx.Resolve<IMvxJsonConverter>().DeserializeObject<T>(reader.ReadToEnd());
                }
                catch (Exception exception)
                {
                    errorAction(exception);
                    return;
                }
                successAction(new MvxDecodedRestResponse<T> { StatusCode = response.StatusCode, Result = result });
            }, errorAction);
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.Network
{
    public class PluginLoader : MvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        protected override void Load()
        {
            Json.PluginLoader.Instance.EnsureLoaded();
            var client = new MvxJsonRestClient();
            Mvx.RegisterSingleton<IMvxRestClient>(client);
            Mvx.RegisterSingleton<IMvxJsonRestClient>(client);
            Mvx.RegisterSingleton<IMvxReachability>(new MvxReachability());
        }
    }
}
