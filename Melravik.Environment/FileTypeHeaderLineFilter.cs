/*
 * Matches a file when the first text line decoded from its header block equals HeaderLine exactly,
 * case included.
 */
using System;
using System.IO;

namespace Melravik.Environment
{
    public class FileTypeHeaderLineFilter : FileTypeFilter
    {
        public FileTypeHeaderLineFilter(FileType fileType, string headerLine)
            : base(fileType)
        {
            if (string.IsNullOrEmpty(headerLine))
                throw new ArgumentNullException("headerLine");

            HeaderLine = headerLine;
        }

        public string HeaderLine { get; private set; }

        public override bool Matches(string fileName, byte[] header)
        {
            var headerStream = new MemoryStream(header);
            var headerReader = new StreamReader(headerStream);
            // ReadLine splits at CR, LF or CRLF and decodes as UTF-8 unless a byte-order mark
            // names another encoding.
            var headerFirstLine = headerReader.ReadLine();
            if (headerFirstLine == HeaderLine)
                return true;

            return false;
        }
    }
}
