/*
 * Picks a file's type by reading its first 512 bytes once and handing them, with the name, to each
 * filter in turn; the first filter whose Matches returns true decides, and the default FileType
 * comes back when none match.
 */
using System;
using System.Collections.Generic;

namespace Melravik.Environment
{
    public abstract class FileTypeFilter
    {
        public const int HeaderBlockSize = 512;

        public static FileType DetermineFileType(string fileName, IEnumerable<FileTypeFilter> filters)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            if (filters == null)
                throw new ArgumentNullException("filters");

            var header = default(byte[]);
            {
                header = new byte[HeaderBlockSize];
                using (var headerStream = System.IO.File.OpenRead(fileName))
                {
                    // The returned count is not used, so a file shorter than 512 bytes leaves the
                    // rest of the buffer as zero bytes that filters still see.
                    headerStream.Read(header, 0, HeaderBlockSize);
                }
            }

            var fileTypeOfFile = default(FileType);
            // Filter order sets priority: when two filters both match, the earlier one wins.
            foreach (var candidate in filters)
            {
                if (candidate.Matches(fileName, header))
                {
                    fileTypeOfFile = candidate.FileType;
                    break;
                }
            }

            return fileTypeOfFile;
        }

        public abstract bool Matches(string fileName, byte[] header);

        protected FileTypeFilter(FileType fileType)
        {
            if (fileType == null)
                throw new ArgumentNullException("fileType");

            FileType = fileType;
        }

        public FileType FileType { get; private set; }
    }
}
