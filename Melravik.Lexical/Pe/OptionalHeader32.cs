using Melravik.Core.Ranges;

namespace Melravik.Lexical.Pe
{
    /// <summary>
    /// Defines the optional header (32-bit version).
    /// </summary>
    public class OptionalHeader32
    {
        /// <summary>
        /// Gets or sets the Win32 structure for this instance.
        /// </summary>
        /// <value>The struct.</value>
        internal IMAGE_OPTIONAL_HEADER32 Struct { get; set; }
        /// <summary>
        /// Gets the magic.
        /// </summary>
        /// <value>The magic.</value>
        public ushort Magic
        {
            get
            {
                // Magic comes straight from the header; under the PE format it tells a 32-bit
                // optional header apart from the 64-bit layout, so check it before trusting the
                // other fields.
                return this.Struct.Magic;
            }
        }

        /// <summary>
        /// Gets the linker version.
        /// </summary>
        /// <value>The linker version.</value>
        public byte MajorLinkerVersion
        {
            get
            {
                return this.Struct.MajorLinkerVersion;
            }
        }

        /// <summary>
        /// Gets the minor linker version.
        /// </summary>
        /// <value>The minor linker version.</value>
        public byte MinorLinkerVersion
        {
            get
            {
                return this.Struct.MinorLinkerVersion;
            }
        }

        /// <summary>
        /// Gets the size of code.
        /// </summary>
        /// <value>The size of code.</value>
        public uint SizeOfCode
        {
            get
            {
                return this.Struct.SizeOfCode;
            }
        }

        /// <summary>
        /// Gets the size of initialized data.
        /// </summary>
        /// <value>The size of initialized data.</value>
        public uint SizeOfInitializedData
        {
            get
            {
                return this.Struct.SizeOfInitializedData;
            }
        }

        /// <summary>
        /// Gets the size of uninitialized data.
        /// </summary>
        /// <value>The size of uninitialized data.</value>
        public uint SizeOfUninitializedData
        {
            get
            {
                return this.Struct.SizeOfUninitializedData;
            }
        }

        /// <summary>
        /// Gets the entry point.
        /// </summary>
        /// <value>The entry point.</value>
        public uint AddressOfEntryPoint
        {
            get
            {
                // This is a relative virtual address, an offset from ImageBase once loaded, not a
                // file offset.
                return this.Struct.AddressOfEntryPoint;
            }
        }

        /// <summary>
        /// Gets the base code.
        /// </summary>
        /// <value>The base code.</value>
        public uint BaseOfCode
        {
            get
            {
                // Relative virtual address, like AddressOfEntryPoint.
                return this.Struct.BaseOfCode;
            }
        }

        /// <summary>
        /// Gets the base data.
        /// </summary>
        /// <value>The base data.</value>
        public uint BaseOfData
        {
            get
            {
                // This field exists only in the 32-bit layout; the 64-bit optional header has no
                // BaseOfData.
                return this.Struct.BaseOfData;
            }
        }

        /// <summary>
        /// Gets the image base.
        /// </summary>
        /// <value>The image base.</value>
        public uint ImageBase
        {
            get
            {
                // Preferred load address. It is 32 bits here, unlike the 64-bit header.
                return this.Struct.ImageBase;
            }
        }

        /// <summary>
        /// Gets the section alignment.
        /// </summary>
        /// <value>The section alignment.</value>
        public uint SectionAlignment
        {
            get
            {
                // Section addresses in memory are multiples of this value.
                return this.Struct.SectionAlignment;
            }
        }

        /// <summary>
        /// Gets the file alignment.
        /// </summary>
        /// <value>The file alignment.</value>
        public uint FileAlignment
        {
            get
            {
                // Section data in the file is aligned to this value, which can differ from
                // SectionAlignment.
                return this.Struct.FileAlignment;
            }
        }

        /// <summary>
        /// Gets the major os version.
        /// </summary>
        /// <value>The major os version.</value>
        public ushort MajorOperatingSystemVersion
        {
            get
            {
                return this.Struct.MajorOperatingSystemVersion;
            }
        }

        /// <summary>
        /// Gets the minor os version.
        /// </summary>
        /// <value>The minor os version.</value>
        public ushort MinorOperatingSystemVersion
        {
            get
            {
                return this.Struct.MinorOperatingSystemVersion;
            }
        }

        /// <summary>
        /// Gets the major image version.
        /// </summary>
        /// <value>The major image version.</value>
        public ushort MajorImageVersion
        {
            get
            {
                return this.Struct.MajorImageVersion;
            }
        }

        /// <summary>
        /// Gets the minor image version.
        /// </summary>
        /// <value>The minor image version.</value>
        public ushort MinorImageVersion
        {
            get
            {
                return this.Struct.MinorImageVersion;
            }
        }

        /// <summary>
        /// Gets the major subsystem version.
        /// </summary>
        /// <value>The major subsystem version.</value>
        public ushort MajorSubsystemVersion
        {
            get
            {
                return this.Struct.MajorSubsystemVersion;
            }
        }

        /// <summary>
        /// Gets the minor subsystem version.
        /// </summary>
        /// <value>The minor subsystem version.</value>
        public ushort MinorSubsystemVersion
        {
            get
            {
                return this.Struct.MinorSubsystemVersion;
            }
        }

        /// <summary>
        /// Gets the win32 version.
        /// </summary>
        /// <value>The win32 version.</value>
        public uint Win32VersionValue
        {
            get
            {
                // Returned as stored, with no check against any expected value.
                return this.Struct.Win32VersionValue;
            }
        }

        /// <summary>
        /// Gets the size of image.
        /// </summary>
        /// <value>The size of image.</value>
        public uint SizeOfImage
        {
            get
            {
                return this.Struct.SizeOfImage;
            }
        }

        /// <summary>
        /// Gets the size of headers.
        /// </summary>
        /// <value>The size of headers.</value>
        public uint SizeOfHeaders
        {
            get
            {
                // Headers size as recorded in the header, not recomputed from the file.
                return this.Struct.SizeOfHeaders;
            }
        }

        /// <summary>
        /// Gets the check sum.
        /// </summary>
        /// <value>The check sum.</value>
        public uint CheckSum
        {
            get
            {
                // The stored checksum is returned as read and not verified against the file
                // contents.
                return this.Struct.CheckSum;
            }
        }

        /// <summary>
        /// Gets the subsystem.
        /// </summary>
        /// <value>The subsystem.</value>
        public Subsystem Subsystem
        {
            get
            {
                // Plain cast from the raw number. A value that matches no Subsystem member still
                // comes through as an unnamed enum value, with no exception.
                return (Subsystem)this.Struct.Subsystem;
            }
        }

        /// <summary>
        /// Gets the DLL characteristics.
        /// </summary>
        /// <value>The DLL characteristics.</value>
        public DllCharacteristics DllCharacteristics
        {
            get
            {
                // Raw flags cast to the flags enum. Unknown bits are kept and not filtered out.
                return (DllCharacteristics)this.Struct.DllCharacteristics;
            }
        }

        /// <summary>
        /// Gets the size of stack reserve.
        /// </summary>
        /// <value>The size of stack reserve.</value>
        public uint SizeOfStackReserve
        {
            get
            {
                // Stack and heap sizes are uint here because of the 32-bit layout. They are not
                // widened to 64 bits.
                return this.Struct.SizeOfStackReserve;
            }
        }

        /// <summary>
        /// Gets the size of stack commit.
        /// </summary>
        /// <value>The size of stack commit.</value>
        public uint SizeOfStackCommit
        {
            get
            {
                return this.Struct.SizeOfStackCommit;
            }
        }

        /// <summary>
        /// Gets the size of heap reserve.
        /// </summary>
        /// <value>The size of heap reserve.</value>
        public uint SizeOfHeapReserve
        {
            get
            {
                return this.Struct.SizeOfHeapReserve;
            }
        }

        /// <summary>
        /// Gets the size of heap commit.
        /// </summary>
        /// <value>The size of heap commit.</value>
        public uint SizeOfHeapCommit
        {
            get
            {
                return this.Struct.SizeOfHeapCommit;
            }
        }

        /// <summary>
        /// Gets the loader flags.
        /// </summary>
        /// <value>The loader flags.</value>
        public uint LoaderFlags
        {
            get
            {
                return this.Struct.LoaderFlags;
            }
        }

        /// <summary>
        /// Gets the number of rvas.
        /// </summary>
        /// <value>The number of rvas.</value>
        public uint NumberOfRvaAndSizes
        {
            get
            {
                // Count of data directory entries as stated by the header. It is not clamped to
                // any maximum, so callers that index directories should bound it.
                return this.Struct.NumberOfRvaAndSizes;
            }
        }
    }
}
