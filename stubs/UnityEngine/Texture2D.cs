// Stands in for Unity's Texture2D: an image placeholder with a size but no pixels to draw. Loaded
// PNG or JPEG data gives it that image's size; EncodeToPNG gives back loaded PNG data, else a blank
// PNG of its size.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private byte[] pngData;

        /// <summary>For the blank placeholders that Resources.Load makes.</summary>
        private Texture2D() : this(1, 1)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Takes the size of PNG or JPEG data and returns true; other data gives the 8x8 stand-in
        /// image and false.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            pngData = null;
            int w, h;
            // Only the header bytes are read for the size. Unlike Unity's LoadImage, no pixels are
            // decoded, so the texture holds a size but nothing to draw.
            if (ReadPngSize(data, out w, out h))
            {
                pngData = (byte[])data.Clone();
            }
            else if (!ReadJpegSize(data, out w, out h))
            {
                width = 8;
                height = 8;
                return false;
            }
            width = w;
            height = h;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            if (pngData != null)
                return (byte[])pngData.Clone();
            // Unity encodes the texture's own pixels. Here, a texture loaded from JPEG data or
            // made new gives a fully transparent PNG of its size, and a texture loaded from PNG
            // data gives back its original bytes.
            return BlankPng(Math.Max(1, width), Math.Max(1, height));
        }

        private static bool ReadPngSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            for (int i = 0; i < 8; i++)
                if (d[i] != sig[i]) return false;
            if (Encoding.ASCII.GetString(d, 12, 4) != "IHDR") return false;
            w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
            h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
            return w > 0 && h > 0;
        }

        private static bool ReadJpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                int length = (d[i + 2] << 8) | d[i + 3];
                bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (startOfFrame)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + length;
            }
            return false;
        }

        private static byte[] BlankPng(int w, int h)
        {
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

                var header = new byte[13];
                WriteBigEndian(header, 0, w);
                WriteBigEndian(header, 4, h);
                header[8] = 8;  // bits per channel
                header[9] = 6;  // RGBA
                WriteChunk(png, "IHDR", header);

                using (var raw = new MemoryStream())
                {
                    using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                    {
                        var row = new byte[1 + w * 4]; // filter byte 0, then transparent pixels
                        for (int y = 0; y < h; y++)
                            z.Write(row, 0, row.Length);
                    }
                    WriteChunk(png, "IDAT", raw.ToArray());
                }

                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc32(head, 4, 4, 0xFFFFFFFFu);
            crc = Crc32(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteBigEndian(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        private static void WriteBigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint Crc32(byte[] data, int offset, int count, uint crc)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return crc;
        }
    }
}
