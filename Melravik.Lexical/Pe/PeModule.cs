/*
 * Reads a Portable Executable image from a file, from this process's memory or from another
 * process's memory, and exposes its headers, sections and data directories. `Load` reads the DOS
 * header, file header, optional header and section table in order. The size of the optional header
 * decides whether a `PeModule32` or a `PeModule64` is built. For a file, a `MappedStream` built
 * from the section table lets a seek to an RVA land on the right file bytes; memory images are
 * already laid out by RVA. The base constructor then parses the export, import and CLI
 * directories, each by setting `Position` on the one shared `Stream` before reading.
 */
namespace Melravik.Lexical.Pe {
    using Melravik.IO;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    #pragma warning disable 1591

    public abstract class PeModule : IDisposable {
        [DllImport(dllName: "dbghelp", CharSet = CharSet.Unicode, EntryPoint = "UnDecorateSymbolName")]
        private static extern int UnDecorateSymbolName(String DecoratedName, StringBuilder UnDecoratedName, int UndecoratedLength, int Flags);

        /// <summary>
        /// Passes the name to dbghelp's `UnDecorateSymbolName` with a 1024-character buffer and
        /// flags 0, then returns whatever text the buffer holds afterwards.
        /// </summary>
        public static String UndecorateName(String decoratedName) {
            const int NAME_SIZE = 1024;
            var name = new StringBuilder(NAME_SIZE);
            var status = UnDecorateSymbolName(decoratedName, name, name.Capacity, Flags: 0);
            return name.ToString();
        }

        internal const int IMAGE_DOS_SIGNATURE = 0x5A4D;
        internal const int IMAGE_OS2_SIGNATURE = 0x454E;
        internal const int IMAGE_OS2_SIGNATURE_LE = 0x454C;
        internal const int IMAGE_VXD_SIGNATURE = 0x454C;
        internal const int IMAGE_NT_SIGNATURE = 0x00004550;
        internal const int IMAGE_COR20_SIGNATURE = 0x424A5342;

        internal const int IMAGE_NUMBEROF_DIRECTORY_ENTRIES = 16;

        /// <summary>
        /// The view starts at the module's base address, so view position 0 is the base and every
        /// later position is an RVA. The length `Int64.MaxValue` sets no upper bound on the view.
        /// </summary>
        public static PeModule Inspect(IntPtr moduleBaseAddress) {
            var stream = new LocalMemoryStream();
            return Load(new StreamView(stream, moduleBaseAddress.ToInt64(), Int64.MaxValue) { Position = 0 }, mapped: true);
        }

        /// <summary>
        /// Works like the overload above, but reads through a stream over the given process's
        /// memory; a null process is rejected first.
        /// </summary>
        public static PeModule Inspect(Process process, IntPtr moduleBaseAddress) {
            ArgumentValidation.CheckNullArgument("process", process);
            var stream = new ProcessMemoryStream(process);
            return Load(new StreamView(stream, moduleBaseAddress.ToInt64(), Int64.MaxValue) { Position = 0 }, mapped: true);
        }

        /// <summary>
        /// The file is opened for reading with read sharing. The module keeps the `FileStream` and
        /// closes it on `Dispose`. `Filename` is set only on this path, so it stays null for
        /// modules inspected in memory.
        /// </summary>
        public static PeModule Load(String filename) {
            var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            var result = Load(stream, mapped: false);
            if (result != null) {
                result.Filename = filename;
            }
            return result;
        }

        /// <summary>
        /// Reads from the stream's current position, which is 0 for both callers. The DOS header's
        /// `e_lfanew` gives the offset of the 4-byte signature, which is read only to step past it.
        /// The file header follows the signature.
        /// </summary>
        private static PeModule Load(Stream stream, Boolean mapped) {
            var reader = new BinaryReader(stream);

            var dosHeaderStruct = stream.ReadStruct<IMAGE_DOS_HEADER>();
            var offset = dosHeaderStruct.e_lfanew;

            stream.Position = offset;
            var sig = reader.ReadUInt32();

            var fileHeaderStruct = stream.ReadStruct<IMAGE_FILE_HEADER>();

            // The optional header kind comes only from `SizeOfOptionalHeader` matching the
            // marshalled size of one of the two structs; any other size reaches the throw below.
            var is32BitHeader = fileHeaderStruct.SizeOfOptionalHeader == Marshal.SizeOf(typeof(IMAGE_OPTIONAL_HEADER32));
            var is64BitHeader = fileHeaderStruct.SizeOfOptionalHeader == Marshal.SizeOf(typeof(IMAGE_OPTIONAL_HEADER64));

            Object optionalHeaderStruct = null;
            if (is32BitHeader) {
                optionalHeaderStruct = stream.ReadStruct<IMAGE_OPTIONAL_HEADER32>();
            } else if (is64BitHeader) {
                optionalHeaderStruct = stream.ReadStruct<IMAGE_OPTIONAL_HEADER64>();
            }

            // The section table is read straight after the optional header, so it relies on that
            // header having been read in full.
            var sectionStructs = stream.ReadStructArray<IMAGE_SECTION_HEADER>((int)fileHeaderStruct.NumberOfSections);

            Stream from;

            if (mapped) {
                from = stream;
            } else {
                // Each section maps its raw file range (`PointerToRawData`, `SizeOfRawData` bytes
                // long) to its `VirtualAddress`, so the directory loaders can seek by RVA on file
                // input too.
                var regions = Array.ConvertAll<IMAGE_SECTION_HEADER, StreamRegion>(sectionStructs, SectionHeaderToStreamRegion);
                from = new MappedStream(stream, regions);
            }

            PeModule result;
            if (is32BitHeader) {
                result = new PeModule32(from, dosHeaderStruct, fileHeaderStruct, (IMAGE_OPTIONAL_HEADER32)optionalHeaderStruct, sectionStructs);
            } else if (is64BitHeader) {
                result = new PeModule64(from, dosHeaderStruct, fileHeaderStruct, (IMAGE_OPTIONAL_HEADER64)optionalHeaderStruct, sectionStructs);
            } else {
                throw new Exception();
            }

            return result;
        }

        private static StreamRegion SectionHeaderToStreamRegion(IMAGE_SECTION_HEADER sectionHeader) {
            return new StreamRegion(sectionHeader.PointerToRawData, sectionHeader.VirtualAddress, sectionHeader.SizeOfRawData);
        }

        public Stream Stream { get; private set; }
        public DosHeader DosHeader { get; private set; }
        public FileHeader FileHeader { get; private set; }
        public String Filename { get; private set; }

        /// <summary>
        /// `Stream` is assigned before the directories are loaded, because every `Load*Directory`
        /// method reads through `this.Stream`. A directory's kind comes from its index in the
        /// array, and the result keeps one entry per array element in the same order.
        /// </summary>
        internal PeModule(
            Stream stream,
            IMAGE_DOS_HEADER dosHeaderStruct,
            IMAGE_FILE_HEADER fileHeaderStruct,
            IMAGE_DATA_DIRECTORY[] dataDirectoryStructs,
            IEnumerable<IMAGE_SECTION_HEADER> sectionDescriptors
        ) {
            ArgumentValidation.CheckNullArgument("stream", stream);
            ArgumentValidation.CheckNullArgument("sectionDescriptors", sectionDescriptors);
            ArgumentValidation.CheckNullArgument("dataDirectories", dataDirectoryStructs);

            Stream = stream;

            DosHeader = new DosHeader() { Struct = dosHeaderStruct };
            FileHeader = new FileHeader() { Struct = fileHeaderStruct };

            SectionDescriptors = sectionDescriptors;

            var dirs = new List<DataDirectory>();
            if (dataDirectoryStructs != null) {
                for (var i = 0; i < dataDirectoryStructs.Length; i++) {
                    var dataDirectoryStruct = dataDirectoryStructs[i];

                    DataDirectory directory = null;
                    // An entry with RVA 0 is never parsed. Indexes other than export, import and
                    // CLI are never parsed either; both cases get a plain `DataDirectory`.
                    if (dataDirectoryStruct.VirtualAddress != 0) {
                        switch ((DataDirectoryIndex)i) {
                        case DataDirectoryIndex.IMAGE_DIRECTORY_ENTRY_EXPORT:
                            directory = LoadExportDirectory(dataDirectoryStruct);
                            break;
                        case DataDirectoryIndex.IMAGE_DIRECTORY_ENTRY_IMPORT:
                            directory = LoadImportDirectory(dataDirectoryStruct);
                            break;
                        case DataDirectoryIndex.IMAGE_DIRECTORY_ENTRY_COM_DESCRIPTOR:
                            directory = LoadCor20Directory(dataDirectoryStruct);
                            break;
                        }
                    }

                    // Also catches a loader that returns null, such as a CLI header whose size
                    // field does not match.
                    if (directory == null) {
                        directory = new DataDirectory(new IntPtr(dataDirectoryStruct.VirtualAddress), dataDirectoryStruct.Size);
                    }

                    dirs.Add(directory);
                }
            }
            DataDirectories = dirs.ToArray();

            var sections = new List<Section>();
            foreach (var descriptor in sectionDescriptors) {
                var section = new Section() { Struct = descriptor };
                sections.Add(section);
            }
            Sections = sections.ToArray();
        }

        /// <summary>
        /// Disposes the stream when the module is collected without an explicit `Dispose`.
        /// </summary>
        ~PeModule() {
            this.Dispose();
        }

        public DataDirectory[] DataDirectories { get; private set; }
        public Section[] Sections { get; private set; }
        private IEnumerable<IMAGE_SECTION_HEADER> SectionDescriptors { get; set; }

        /// <summary>
        /// Returns the first descriptor with that name in table order, or null if there is none.
        /// </summary>
        private IMAGE_SECTION_HEADER? FindSection(String name) {
            foreach (var descriptor in this.SectionDescriptors) {
                if (descriptor.Name == name) {
                    return descriptor;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first section whose range holds the RVA, or null if none does.
        /// </summary>
        private IMAGE_SECTION_HEADER? FindSectionContainingRva(UInt32 rva) {
            foreach (var descriptor in this.SectionDescriptors) {
                if (descriptor.Contains(rva)) {
                    return descriptor;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the header's leading size field before reading the whole struct from the same
        /// position again. It then seeks to the metadata root and reads the fixed part, a version
        /// string of `Length` characters, the 16-bit flags and stream count, and then each stream
        /// header.
        /// </summary>
        private Cor20Directory LoadCor20Directory(IMAGE_DATA_DIRECTORY corEntry) {
            var stream = this.Stream;
            var reader = new BinaryReader(stream, Encoding.UTF8);
            stream.Position = corEntry.VirtualAddress;

            var cb = reader.ReadInt32();
            if (cb != ReflectionExtensions.SizeOf(typeof(IMAGE_COR20_HEADER))) {
                return null;
            }

            stream.Position = corEntry.VirtualAddress;
            var header = stream.ReadStruct<IMAGE_COR20_HEADER>();

            stream.Position = header.MetaData.VirtualAddress;
            var headerPart1 = stream.ReadStruct<Cor20MetadataRootHeaderPart1>();
            // Uses the UTF-8 reader over the same stream, so the version characters continue right
            // after the fixed part.
            var version = new String(reader.ReadChars(headerPart1.Length));

            var metadataHeader = new Cor20MetadataHeader() {
                Signature = headerPart1.Signature,
                MajorVersion = headerPart1.MajorVersion,
                MinorVersion = headerPart1.MinorVersion,
                Reserved = headerPart1.Reserved,
                Length = headerPart1.Length,
                Version = version,
                Flags = reader.ReadInt16(),
                Streams = reader.ReadInt16(),
            };

            var streamHeaders = new Cor20StreamHdr[metadataHeader.Streams];
            for (var i = 0; i < metadataHeader.Streams; i++) {
                var streamHeader = new Cor20StreamHdr() {
                    Offset = reader.ReadInt32(),
                    Size = reader.ReadInt32(),
                    Name = stream.ReadAsciiZ(),
                };
                // Stream headers start on 4-byte boundaries. For example, if the name ends at
                // position 0x4E, the padding is (4 - 2) % 4 = 2 and the next header starts at
                // 0x50; at 0x50 the padding is 0.
                var padding = (4 - stream.Position % 4) % 4;
                stream.Position += padding;
                streamHeaders[i] = streamHeader;
            }

            metadataHeader.StreamHeaders = streamHeaders;

            var directory = new Cor20Directory(
                new IntPtr(corEntry.VirtualAddress),
                corEntry.Size,
                header,
                metadataHeader
            );

            return directory;
        }

        /// <summary>
        /// Reads import descriptors until one has `OriginalFirstThunk` 0. For each descriptor it
        /// reads the module name, walks the lookup table to build the `Imports`, then walks the
        /// `FirstThunk` table to record the `BoundThunks`.
        /// </summary>
        private ImportDirectory LoadImportDirectory(IMAGE_DATA_DIRECTORY importEntry) {
            var stream = this.Stream;

            if (importEntry.VirtualAddress == 0) {
                return null;
            }

            stream.Position = importEntry.VirtualAddress;

            var descriptorList = new List<IMAGE_IMPORT_DESCRIPTOR>();
            var descriptor = stream.ReadStruct<IMAGE_IMPORT_DESCRIPTOR>();
            while (descriptor.OriginalFirstThunk != 0) {
                descriptorList.Add(descriptor);
                descriptor = stream.ReadStruct<IMAGE_IMPORT_DESCRIPTOR>();
            }

            var directory = new ImportDirectory(new IntPtr(importEntry.VirtualAddress), importEntry.Size);

            var reader = new BinaryReader(stream, Encoding.ASCII);
            var is64 = this is PeModule64;
            // The top bit of a 64-bit or 32-bit thunk entry marks an import by ordinal.
            var ordinalFlag = is64 ? 0x8000000000000000UL : 0x80000000UL;
            foreach (var descriptorCurrent in descriptorList) {
                descriptor = descriptorCurrent;
                stream.Position = descriptor.Name;
                var moduleName = stream.ReadAsciiZ();

                var table = new ImportTable(
                    new IntPtr(descriptor.OriginalFirstThunk),
                    new IntPtr(descriptor.FirstThunk),
                    moduleName,
                    descriptor.TimeDateStamp
                );
                directory.ImportTables.Add(table);

                stream.Position = (long)descriptor.OriginalFirstThunk;
                while (true) {
                    // Entries are 8 bytes wide in a `PeModule64` and 4 bytes otherwise; a zero
                    // entry ends the table.
                    var next = is64 ? reader.ReadUInt64() : reader.ReadUInt32();
                    if (next == 0x00000000) {
                        break;
                    }

                    var ordinal = (next & ordinalFlag) != 0;
                    if (ordinal) {
                        // The ordinal is the low 16 bits; for example, entry 0x80000010 gives
                        // ordinal 0x10.
                        var ordinalHint = (UInt16)(next & 0x0000ffff);
                        var import = new Import(ordinalHint);
                        table.Imports.Add(import);
                    } else {
                        var nameTable = (Int32)(next & 0x8fffffff);
                        // The position is saved and restored so the next lookup entry is read
                        // after this one, once the hint and name have been read elsewhere.
                        var position = stream.Position;
                        stream.Position = nameTable;
                        // A hint/name entry is a 16-bit hint followed by a zero-terminated name.
                        var ordinalHint = reader.ReadUInt16();
                        var name = stream.ReadAsciiZ();
                        stream.Position = position;

                        var import = new Import(ordinalHint, name);
                        table.Imports.Add(import);
                    }
                }

                stream.Position = (long)descriptor.FirstThunk;
                while (true) {
                    // The position is taken before the read, so the thunk records the RVA of its
                    // own slot together with the value stored in it.
                    var address = stream.Position;
                    var next = is64 ? reader.ReadUInt64() : reader.ReadUInt32();
                    if (next == 0x00000000) {
                        break;
                    }
                    var ordinal = (next & ordinalFlag) != 0;
                    // Entries with the ordinal bit set are not added to `BoundThunks`.
                    if (!ordinal) {
                        var thunk = new ImportThunk(new IntPtr(address), new IntPtr((long)next));
                        table.BoundThunks.Add(thunk);
                    }
                }
            }

            return directory;
        }

        /// <summary>
        /// Reads the name RVAs and the names, then a 16-bit function index for each name, then the
        /// function RVAs, and builds one `Export` per function RVA.
        /// </summary>
        private ExportDirectory LoadExportDirectory(IMAGE_DATA_DIRECTORY exportEntry) {
            var stream = this.Stream;
            stream.Position = exportEntry.VirtualAddress;

            var exportDirectoryStruct = stream.ReadStruct<IMAGE_EXPORT_DIRECTORY>();
            var exportDirectory = new ExportDirectory(new IntPtr(exportEntry.VirtualAddress), exportEntry.Size, exportDirectoryStruct.Base);

            var reader = new BinaryReader(stream);

            stream.Position = exportDirectoryStruct.AddressOfNames;

            var nameTable = new UInt32[exportDirectoryStruct.NumberOfNames];
            for (var i = 0; i < nameTable.Length; i++) {
                var address = reader.ReadUInt32();
                nameTable[i] = address;
            }

            var names = new String[nameTable.Length];
            for (var i = 0; i < names.Length; i++) {
                var address = nameTable[i];
                stream.Position = address;
                var value = stream.ReadAsciiZ();
                names[i] = value;
            }

            stream.Position = exportDirectoryStruct.AddressOfNameOrdinals;

            // Maps a function index to its name. If two names share an index, the later one wins.
            var nameOrdinalTable = new Dictionary<Int32, String>();
            for (var i = 0; i < names.Length; i++) {
                var name = names[i];
                var ordinal = reader.ReadUInt16();
                nameOrdinalTable[ordinal] = name;
            }

            stream.Position = exportDirectoryStruct.AddressOfFunctions;

            var exportRvaTable = new IntPtr[exportDirectoryStruct.NumberOfFunctions];
            for (var i = 0; i < exportRvaTable.Length; i++) {
                var address = new IntPtr(reader.ReadUInt32());
                exportRvaTable[i] = address;
            }

            for (var i = 0; i < exportRvaTable.Length; i++) {
                var exportRva = exportRvaTable[i];
                // An export's ordinal is its index plus `Base`; with `Base` 1, index 0 is ordinal
                // 1.
                var ordinal = i + exportDirectoryStruct.Base;
                nameOrdinalTable.TryGetValue(i, out var name);
                Export export;
                // An RVA that falls inside the export directory's own range points at a forwarder
                // string rather than code, so that string is read and stored with the export.
                if (exportDirectory.Contains(exportRva)) {
                    stream.Position = exportRva.ToInt64();
                    var exportForwarderString = stream.ReadAsciiZ();
                    export = new Export(ordinal, exportRva, name, exportForwarderString);
                } else {
                    export = new Export(ordinal, exportRva, name);
                }
                exportDirectory.Exports.Add(export);
            }

            return exportDirectory;
        }

        /// <summary>
        /// Disposes the underlying stream; the finalizer calls this method too.
        /// </summary>
        public void Dispose() {
            this.Stream.Dispose();
        }
    }
}
