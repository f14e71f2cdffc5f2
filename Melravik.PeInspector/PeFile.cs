/*
 * Reads a Portable Executable file into a PeFile by passing a fresh instance to a StructSerializer
 * over a read-only stream. Attributes on the properties refer by name to other members, which
 * supply file offsets, presence conditions, type switches and array counts from values already
 * read. The DOS header gives the offset of the signature and file header. The file header's
 * optional-header size picks the optional header type, and its section count sizes the section
 * table. The CLI header and metadata are then located by mapping their RVAs to file offsets
 * through the section table.
 */
using System;
using System.IO;
using System.Linq;

namespace Melravik.PeInspector
{
    public class PeFile
    {
        // Signatures from winnt.h
        
        internal const int IMAGE_OS2_SIGNATURE = 0x454E;
        internal const int IMAGE_OS2_SIGNATURE_LE = 0x454C; // Vxd string ("LE")
        internal const int IMAGE_VXD_SIGNATURE = 0x454C;
        
        /// <summary>
        /// The PE signature "PE\0\0" read as a little-endian 32-bit value.
        /// </summary>
        internal const int IMAGE_NT_SIGNATURE = 0x00004550;
        
        /// <summary>
        /// Throws for a null name, and lets FileStream errors propagate. The stream is disposed
        /// before returning, so everything the instance holds must be read inside the using block.
        /// </summary>
        public static PeFile Open(string fileName)
        {
            if(fileName == null)
                throw new ArgumentNullException("FileName");
            
            PeFile target = new PeFile();
            using(FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                
                StructSerializer serializer = new StructSerializer(stream);
                serializer.ReadStruct(target);
                
            }
            return target;
        }

        /// <summary>
        /// Protected, so instances come only from Open or from subclasses.
        /// </summary>
        protected PeFile()
        {
        }

        /// <summary>
        /// Scans the sections in table order and returns the first one that contains the RVA, or
        /// null if none does.
        /// </summary>
        public SectionHeader FindSectionContainingRva(int rva)
        {
            if(SectionHeaders == null)
                throw new InvalidOperationException("Sections not loaded");
            
            foreach(SectionHeader header in SectionHeaders) {
                if(header.Contains(rva)) {
                    return header;
                }
            }
            
            return null;
        }
        
        public int? VirtualToFile(int rva)
        {
            SectionHeader header = FindSectionContainingRva(rva);
            if (header == null)
                return null;
            else
            {
                // Shifts the RVA from the section's virtual base to its raw-data base. For
                // example, RVA 0x2010 in a section with VirtualAddress 0x2000 and PointerToRawData
                // 0x400 gives file offset 0x410.
                int file = rva - header.VirtualAddress + header.PointerToRawData;
                return file;
            }

        }

        // DOS Header
		
		public DosHeader DosHeader {
	       	get;
	       	private set;
	    }

        // Coff Header

        private bool IsNewExeFormat
        {
            get
            {
                // A zero offset in the DOS header means there is no newer header after the DOS
                // stub.
                return DosHeader.NewExeHeaderOffset != 0;
            }
        }

        [SerializedOffset("DosHeader.NewExeHeaderOffset")]
        public int Signature {
            get;
            private set;
        }

        public NewExeFileHeader NewExeFileHeader
        {
            get;
            private set;
        }

        // Optional Header
        public bool Has32BitHeader {
            // 0xE0 (224 bytes) is the size of the 32-bit optional header including its data
            // directories.
            get { return NewExeFileHeader.SizeOfOptionalHeader == 0x00E0; }
        }

        public bool Has64BitHeader {
            get { return false; }
        }

        [SerializeSwitch("Has32BitHeader", typeof(OptionalHeader32))]
        [SerializeSwitch("Has64BitHeader", typeof(OptionalHeader64))]
        public object OptionalHeader {
            get;
            private set;
        }
        
        public OptionalHeader32 OptionalHeader32 {
            get { return this.OptionalHeader as OptionalHeader32; }
        }
        
        public OptionalHeader64 OptionalHeader64 {
            get { return this.OptionalHeader as OptionalHeader64; }
        }

        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, "NewExeFileHeader.NumberOfSections")]
        public SectionHeader[] SectionHeaders
        {
            get;
            private set;
        }

        public DataDirectory CliDirectory
        {
            get 
            { 
                DataDirectory dir = null;
                OptionalHeader32 peHeader= OptionalHeader32;
                OptionalHeader64 peHeader64= OptionalHeader64;
                if (peHeader != null)
                {
                    // Slot 14 of the data directory table is the CLI header entry in the PE
                    // format.
                    dir = peHeader.DataDirectory[14];
                }
                else if (peHeader64 != null)
                {
                    dir = peHeader64.DataDirectory[14];
                }
                return dir;
            }
        }

        public int CliDirectoryFileOffset
        {
            get
            {
                DataDirectory dir = CliDirectory;
                if(dir == null)
                    throw new InvalidOperationException("CLI Directory not present");
                
                // Value throws InvalidOperationException when no section contains the directory's
                // RVA.
                return VirtualToFile(dir.VirtualAddress).Value;
            }
        }

        public bool HasCor20Header {
            // A zero virtual address marks the CLI directory as unused.
            get { DataDirectory dir = CliDirectory; return dir != null && dir.VirtualAddress != 0; }
        }

        [SerializedCondition("HasCor20Header"), SerializedOffset("CliDirectoryFileOffset")]
        public Cor20Header Cor20Header {
            get;
            private set;
        }

        public int CliMetadataRootFileOffset
        {
            get
            {
                Cor20Header cor20Header = Cor20Header;
                if(cor20Header == null)
                    throw new InvalidOperationException("CLI Directory not present");
                
                // The metadata root is found through the RVA stored in the CLI header, not through
                // a data directory.
                return VirtualToFile(cor20Header.MetaData.VirtualAddress).Value;
            }
        }

        [SerializedOffset("CliMetadataRootFileOffset"), SerializedCondition("HasCor20Header")]
        public Cor20Metadata Metadata {
            get;
            private set;
        }
    }
}
