using System;
using System.IO;

namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// A leaf of the resource tree: where the resource's data lies.
    /// </summary>
    public class ResourceDataDescriptor : ResourceItem
    {
        /// <summary>
        /// Size of the BITMAPFILEHEADER that a bitmap resource lacks.
        /// </summary>
        private const int BitmapFileHeaderSize = 14;

        public ResourceDataDescriptor(PeModule module, ResourcePath path, uint rva, uint size, uint codePage)
            : base(module, path)
        {
            this.Rva = rva;
            this.Size = size;
            this.CodePage = codePage;
        }

        public uint Rva { get; private set; }

        public uint Size { get; private set; }

        public uint CodePage { get; private set; }

        /// <summary>
        /// Returns the resource's bytes. A bitmap comes as a whole .bmp file: the data is a DIB, and
        /// the file header that a .bmp needs in front of it is added.
        /// </summary>
        public byte[] GetData()
        {
            var offset = Module.RvaToFileOffset(Rva);
            if (offset == null)
                throw new BadImageFormatException("Resource data RVA 0x" + Rva.ToString("X8") + " is in no section");

            var data = new byte[Size];
            using (var stream = Module.GetStream())
            {
                stream.Position = offset.Value;
                if (stream.Read(data, 0, data.Length) < data.Length)
                    throw new EndOfStreamException();
            }

            return PredefinedType == ResourceType.Bitmap ? AddBitmapFileHeader(data) : data;
        }

        /// <summary>
        /// Returns the resource as an object: a <see cref="DialogTemplate"/> for a dialog, else null.
        /// </summary>
        public object LoadObject()
        {
            return PredefinedType == ResourceType.Dialog ? DialogTemplate.Parse(GetData()) : null;
        }

        private static byte[] AddBitmapFileHeader(byte[] dib)
        {
            // The pixels follow the info header and the color table.
            var headerSize = BitConverter.ToInt32(dib, 0);
            int colorTableSize;
            if (headerSize == 12)
            {
                // BITMAPCOREHEADER: three-byte RGBTRIPLE entries, all 2^bits of them.
                var bits = BitConverter.ToUInt16(dib, 10);
                colorTableSize = bits <= 8 ? 3 << bits : 0;
            }
            else
            {
                var bits = BitConverter.ToUInt16(dib, 14);
                var compression = BitConverter.ToUInt32(dib, 16);
                var colorsUsed = BitConverter.ToUInt32(dib, 32);
                var colors = colorsUsed != 0 ? (int)colorsUsed : bits <= 8 ? 1 << bits : 0;
                colorTableSize = 4 * colors;
                // BI_BITFIELDS with a plain BITMAPINFOHEADER: three color masks follow it.
                if (headerSize == 40 && compression == 3)
                    colorTableSize += 12;
            }

            var file = new byte[BitmapFileHeaderSize + dib.Length];
            file[0] = (byte)'B';
            file[1] = (byte)'M';
            BitConverter.GetBytes(file.Length).CopyTo(file, 2);
            BitConverter.GetBytes(BitmapFileHeaderSize + headerSize + colorTableSize).CopyTo(file, 10);
            dib.CopyTo(file, BitmapFileHeaderSize);
            return file;
        }
    }
}
