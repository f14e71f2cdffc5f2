using System.ComponentModel;
using System.Linq;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// The metadata root and its stream headers (ECMA-335 II.24.2.1).
    /// </summary>
    [Description("Metadata root")]
    public class Cor20MetadataRootHeader : PeHeaderStruct
    {
        /// <summary>
        /// "BSJB" read as a little-endian double word.
        /// </summary>
        public const uint MetadataSignature = 0x424A5342;

        [Category(PeModule.LayoutCategoryName)]
        public uint Signature { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MajorVersion { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MinorVersion { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint Reserved { get; private set; }

        /// <summary>
        /// Bytes allocated to <see cref="Version"/>, a multiple of four.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public uint Length { get; private set; }

        /// <summary>
        /// The runtime version the metadata was built for, such as "v4.0.30319".
        /// </summary>
        [Category(PeModule.PlatformCategoryName)]
        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, nameof(Length))]
        public string Version { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public ushort Flags { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public ushort Streams { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, nameof(Streams))]
        public Cor20StreamHdr[] StreamHeaders { get; private set; }

        public bool IsSignatureValid
        {
            get { return Signature == MetadataSignature; }
        }

        /// <summary>
        /// Returns the header of the stream with the given name, or null when there is none.
        /// </summary>
        public Cor20StreamHdr GetStreamHeader(string name)
        {
            return StreamHeaders.FirstOrDefault(header => header.Name == name);
        }
    }
}
