using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Finds text in binary data: runs of printable ASCII characters, or of UTF-16LE characters in
    /// the ASCII range.
    /// </summary>
    public static class StringScanner
    {
        /// <summary>
        /// The fewest characters a run needs to count as a string.
        /// </summary>
        public const int MinimumLength = 4;

        /// <summary>
        /// Scans the stream from its position to its end, in position order. The callback hears of
        /// every two bytes read.
        /// </summary>
        public static IEnumerable<ScannedString> Scan(Stream stream, Action<long> bytesRead)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            return ScanData(stream, bytesRead);
        }

        private static IEnumerable<ScannedString> ScanData(Stream stream, Action<long> bytesRead)
        {
            var start = stream.Position;
            var data = new MemoryStream();
            var buffer = new byte[2];
            for (var read = stream.Read(buffer, 0, 2); read > 0; read = stream.Read(buffer, 0, 2))
            {
                data.Write(buffer, 0, read);
                bytesRead?.Invoke(read);
            }

            var bytes = data.ToArray();
            var i = 0;
            while (i < bytes.Length)
            {
                // A UTF-16 run is tried first: its every other byte is zero, so the ASCII test
                // would see it as one-character pieces.
                var wide = 0;
                while (i + 2 * wide + 1 < bytes.Length && IsPrintable(bytes[i + 2 * wide]) && bytes[i + 2 * wide + 1] == 0)
                    wide++;
                if (wide >= MinimumLength)
                {
                    yield return new ScannedString(Encoding.Unicode.GetString(bytes, i, 2 * wide), start + i);
                    i += 2 * wide;
                    continue;
                }

                var narrow = 0;
                while (i + narrow < bytes.Length && IsPrintable(bytes[i + narrow]))
                    narrow++;
                if (narrow >= MinimumLength)
                {
                    yield return new ScannedString(Encoding.ASCII.GetString(bytes, i, narrow), start + i);
                    i += narrow;
                    continue;
                }

                i++;
            }
        }

        /// <summary>
        /// Reads a zero-terminated run of printable ASCII characters at the stream's position, at
        /// most <paramref name="maxLength"/> characters (−1 for no limit). Returns null when the
        /// bytes there are no such string.
        /// </summary>
        public static ScannedString? TryReadString(Stream stream, long maxLength)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            var start = stream.Position;
            var text = new StringBuilder();
            for (var b = stream.ReadByte(); b != 0; b = stream.ReadByte())
            {
                if (b < 0 || !IsPrintable((byte)b) || (maxLength >= 0 && text.Length >= maxLength))
                    return null;
                text.Append((char)b);
            }

            return text.Length > 0 ? new ScannedString(text.ToString(), start) : (ScannedString?)null;
        }

        private static bool IsPrintable(byte b)
        {
            return (b >= 0x20 && b < 0x7F) || b == '\t' || b == '\r' || b == '\n';
        }
    }
}
