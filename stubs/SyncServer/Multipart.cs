// Stand-in for the remote sync server's upload reader: a tolerant multipart/form-data parser, because the
// app writes its parts with Environment.NewLine ("\n" on Android and Linux), which ASP.NET Core's reader refuses.
using System;
using System.Collections.Generic;
using System.Text;

namespace SyncServer
{
    class Part
    {
        public string Name;
        public string FileName;
        public byte[] Data;
        public string Text => Encoding.UTF8.GetString(Data);
    }

    static class Multipart
    {
        public static string Boundary(string contentType)
        {
            foreach (var piece in (contentType ?? "").Split(';'))
            {
                var p = piece.Trim();
                if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                    return p.Substring(9).Trim('"');
            }
            return null;
        }

        /// <summary>
        /// Splits the body on "--boundary" lines. The newline style is taken from the first boundary line;
        /// exactly one newline before each following boundary belongs to that boundary, not to the part.
        /// </summary>
        public static List<Part> Parse(byte[] body, string boundary)
        {
            var parts = new List<Part>();
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var span = new ReadOnlySpan<byte>(body);
            int at = span.IndexOf(delimiter);
            if (at < 0) return parts;
            at += delimiter.Length;
            var nl = at + 1 < body.Length && body[at] == '\r' && body[at + 1] == '\n' ? new byte[] { 13, 10 } : new byte[] { 10 };
            var separator = new byte[nl.Length + delimiter.Length];
            nl.CopyTo(separator, 0);
            delimiter.CopyTo(separator, nl.Length);
            var headerEnd = new byte[nl.Length * 2];
            nl.CopyTo(headerEnd, 0);
            nl.CopyTo(headerEnd, nl.Length);

            while (at + 1 < body.Length && !(body[at] == '-' && body[at + 1] == '-'))
            {
                int start = at + nl.Length;
                int rel = span.Slice(start).IndexOf(separator);
                int end = rel < 0 ? body.Length : start + rel;
                var chunk = span.Slice(start, end - start);
                int split = chunk.IndexOf(headerEnd);
                var part = new Part { Data = split < 0 ? new byte[0] : chunk.Slice(split + headerEnd.Length).ToArray() };
                var headers = Encoding.UTF8.GetString(split < 0 ? chunk : chunk.Slice(0, split));
                foreach (var line in headers.Split('\n'))
                {
                    if (!line.TrimStart().StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) continue;
                    part.Name = Attribute(line, "name");
                    part.FileName = Attribute(line, "filename");
                }
                parts.Add(part);
                if (rel < 0) break;
                at = end + separator.Length;
            }
            return parts;
        }

        static string Attribute(string line, string name)
        {
            foreach (var piece in line.Split(';'))
            {
                var p = piece.Trim();
                if (p.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
                    return p.Substring(name.Length + 1).Trim().Trim('"');
            }
            return null;
        }
    }
}
