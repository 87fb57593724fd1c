// Stand-in for the remote sync server's file storage: draws the plan tiles (packed into a .pak with 001's
// PakWriter), signatures and photos that the data file names, as small PNG files written in code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NorteNix.Pak;

namespace SyncServer
{
    static class Images
    {
        public const int TileSize = 256;

        static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        /// <summary>An 8-bit RGB PNG; pixel(x, y) gives the colour as 0xRRGGBB.</summary>
        public static byte[] Png(int width, int height, Func<int, int, int> pixel)
        {
            var raw = new byte[height * (1 + width * 3)];
            for (int y = 0, i = 0; y < height; y++)
            {
                raw[i++] = 0;
                for (int x = 0; x < width; x++)
                {
                    int c = pixel(x, y);
                    raw[i++] = (byte)(c >> 16); raw[i++] = (byte)(c >> 8); raw[i++] = (byte)c;
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height);
            header[8] = 8; header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            BigEndian(b, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8 + data.Length; i++) crc = CrcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            BigEndian(b, 8 + data.Length, crc ^ 0xFFFFFFFFu);
            s.Write(b, 0, b.Length);
        }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        // Walls of a drawn floor plan, as fractions of the plan's width and height (x1, y1, x2, y2).
        static readonly double[][] Walls =
        {
            new[] { 0.05, 0.08, 0.95, 0.08 }, new[] { 0.05, 0.92, 0.95, 0.92 }, new[] { 0.05, 0.08, 0.05, 0.92 },
            new[] { 0.95, 0.08, 0.95, 0.92 }, new[] { 0.40, 0.08, 0.40, 0.42 }, new[] { 0.40, 0.52, 0.40, 0.92 },
            new[] { 0.05, 0.50, 0.30, 0.50 }, new[] { 0.70, 0.08, 0.70, 0.60 }, new[] { 0.70, 0.70, 0.70, 0.92 },
            new[] { 0.70, 0.55, 0.95, 0.55 }
        };

        /// <summary>
        /// The plan's tiles "z-x-y.png": zoom level z runs from 0 (the whole plan scaled into few tiles) to
        /// zoomLevels-1 (full size), each level twice the size of the one before; tiles are TileSize square.
        /// </summary>
        public static Dictionary<string, byte[]> PlanTiles(int width, int height, int zoomLevels, int tint)
        {
            var tiles = new Dictionary<string, byte[]>();
            for (int z = 0; z < zoomLevels; z++)
            {
                double scale = Math.Pow(2, z - (zoomLevels - 1));
                int cols = (int)Math.Ceiling(width * scale / TileSize), rows = (int)Math.Ceiling(height * scale / TileSize);
                double wall = Math.Max(4, 2 / scale);
                for (int tx = 0; tx < cols; tx++)
                for (int ty = 0; ty < rows; ty++)
                    tiles[$"{z}-{tx}-{ty}.png"] = Png(TileSize, TileSize, (x, y) =>
                    {
                        double px = (tx * TileSize + x) / scale, py = (ty * TileSize + y) / scale;
                        if (px >= width || py >= height) return 0xFFFFFF;
                        foreach (var w in Walls)
                            if (Distance(px, py, w[0] * width, w[1] * height, w[2] * width, w[3] * height) <= wall / 2) return 0x303030;
                        if (px % 64 < 1 / scale || py % 64 < 1 / scale) return tint;
                        return 0xFAFAF5;
                    });
            }
            return tiles;
        }

        static double Distance(double px, double py, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1, len = dx * dx + dy * dy;
            double t = len == 0 ? 0 : Math.Clamp(((px - x1) * dx + (py - y1) * dy) / len, 0, 1);
            double cx = x1 + t * dx - px, cy = y1 + t * dy - py;
            return Math.Sqrt(cx * cx + cy * cy);
        }

        /// <summary>Packs the tiles into a .pak with 001's PakWriter.</summary>
        public static void WritePak(string path, Dictionary<string, byte[]> tiles)
        {
            using (var file = File.Create(path))
                new PakWriter(new MemoryFiles(tiles)).Write(file, tiles.Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray());
        }

        class MemoryFiles : IFileAdapter
        {
            readonly Dictionary<string, byte[]> _files;
            public MemoryFiles(Dictionary<string, byte[]> files) { _files = files; }
            public Stream OpenFile(string filename) => new MemoryStream(_files[filename], false);
        }

        /// <summary>A pen stroke on white, standing in for a captured signature.</summary>
        public static byte[] Signature(int seed) => Png(240, 90, (x, y) =>
            Math.Abs(y - (45 + 22 * Math.Sin(x / (9.0 + seed % 5)) * Math.Cos(x / 31.0))) < 2.2 && x > 15 && x < 225 ? 0x10206A : 0xFFFFFF);

        /// <summary>A small picture standing in for a site photo, or a red scribble over it for a markup.</summary>
        public static byte[] Photo(int seed, bool markup) => Png(320, 240, (x, y) =>
        {
            if (markup && Math.Abs(Math.Sqrt((x - 160) * (x - 160) + (y - 120) * (y - 120)) - 60) < 3) return 0xE02020;
            if (y > 150 + 10 * Math.Sin((x + seed * 40) / 25.0)) return 0x8A7F6A;
            return (0x70 + y / 4) << 8 | (0x90 + y / 3) | (0x40 + seed * 20 % 60) << 16;
        });
    }
}
