/*
 * Writes a multipart/form-data body by hand into a stream the caller supplies. Every part opens
 * with the boundary line. WriteInfo adds a named part that holds an object serialized to JSON.
 * WriteFileData adds a part named "files" that carries raw stream bytes under a given file name.
 * WriteEndBoundary closes the body, so it must be called last. The boundary must match the one in
 * ContentType, which GetSuitableRequest sets on a POST request.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace zallaLia.Mobile.Core.RemoteApi.Uploading
{
    public class UploadStreamBuilder
    {
        /// <summary>
        /// Made of 27 dashes and the construction-time tick count in hex. Each instance gets its
        /// own value, so use the same builder for the header and the body.
        /// </summary>
        private readonly string _boundaryDeceleration = "---------------------------" + DateTime.Now.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);
        private string Boundary => "--" + _boundaryDeceleration;
        private string EndBoundary => Boundary + "--";
        public string ContentType => "multipart/form-data; boundary=" + _boundaryDeceleration;
        private const string FileStreamContentType = "application/octet-stream";

        public WebRequest GetSuitableRequest(string uri)
        {
            var request = WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = ContentType;
            return request;
        }

        public void WriteInfo(Stream requestStream, object information, string dataName)
        {
            var boundarybytes = StringToAscii(Boundary + Environment.NewLine);
            requestStream.Write(boundarybytes, 0, boundarybytes.Length);

            boundarybytes = StringToAscii($"Content-Disposition: form-data; name=\"{dataName}\"{Environment.NewLine}{Environment.NewLine}");
            requestStream.Write(boundarybytes, 0, boundarybytes.Length);

            string body = JsonConvert.SerializeObject(information);

            // Part headers go through StringToAscii, but the JSON goes out as UTF-8, so non-ASCII
            // text in the data is kept.
            boundarybytes = Encoding.UTF8.GetBytes(body + Environment.NewLine);
            requestStream.Write(boundarybytes, 0, boundarybytes.Length);
        }

        public void WriteFileData(Stream requestStream, Stream filedata, string fileName)
        {
            var boundarybytes = StringToAscii(Boundary + Environment.NewLine);
            requestStream.Write(boundarybytes, 0, boundarybytes.Length);

            boundarybytes = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", "files", fileName, Environment.NewLine));
            requestStream.Write(boundarybytes, 0, boundarybytes.Length);

            boundarybytes = StringToAscii($"Content-Type: {FileStreamContentType}{Environment.NewLine}{Environment.NewLine}");
            requestStream.Write(boundarybytes, 0, boundarybytes.Length);


            // Copies from the stream's current position to its end. The stream is not rewound or
            // disposed here.
            filedata.CopyTo(requestStream);

            boundarybytes = StringToAscii(Environment.NewLine);
            requestStream.Write(boundarybytes, 0, boundarybytes.Length);
        }

        public void WriteEndBoundary(Stream requestStream)
        {
            var trailer = StringToAscii(EndBoundary);
            requestStream.Write(trailer, 0, trailer.Length);
        }

        /// <summary>
        /// Maps each char to one byte and turns anything above 0x7F into '?'. For example, "é"
        /// becomes "?", and the output length always equals the string's char count.
        /// </summary>
        protected static byte[] StringToAscii(string s)
        {
            var retval = new byte[s.Length];
            for (int ix = 0; ix < s.Length; ++ix)
            {
                char ch = s[ix];
                if (ch <= 0x7f) retval[ix] = (byte)ch;
                else retval[ix] = (byte)'?';
            }
            return retval;
        }
    }
}
