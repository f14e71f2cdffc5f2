/*
 * Parses a Portable Executable image and answers questions about its structure. Open reads the DOS
 * header, the PE file header, a 32- or 64-bit optional header and the section table, and follows
 * the CLI header chain when one is present, recording each file offset in a PeFileLayout as it
 * goes. Exports, imports, resources and CLI metadata are built on first access through Lazy
 * fields, but Open forces the export and import directories at its end to fill the name tables
 * behind symbol lookups. Every read goes through GetStream, which serves the bytes buffered by
 * Open when there are any and otherwise reopens the file.
 */
namespace Melravik.Mirror.PeFormat
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Text;
	using Melravik.Mirror.CliMetadata;
	using Melravik.Mirror.Ia32;
	using Melravik.Mirror.PeFormat.Resources;

	/// <summary>
	/// Holds the parsed headers of one image; Open is the public way to build one, and all header
	/// properties have private setters, so they keep the values Open parsed.
	/// </summary>
	public class PeModule
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string fileName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PeModuleType moduleType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DosHeader dosHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NewExeFileHeader newExeFileHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IOptionalHeader optionalHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SectionHeader[]? sectionHeaders;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PeFileLayout? fileLayout;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private long loadBaseAddress;

		/// <summary>
		/// Each Lazy runs its loader on the first read of the matching property and then caches the
		/// result, including a null result for an absent directory.
		/// </summary>
		private Lazy<ExportDirectory?> _exportDirectory;
		private Lazy<ImportDirectory?> _importDirectory;
		private Lazy<ResourceDirectory?> _resourceRootDirectory;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isCliAssembly;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Cor20Header? cor20Header;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Cor20MetadataRootHeader? cor20MetadataRootHeader;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Cor20MetadataStreamHeader? cor20MetadataStreamHeader;

		private Lazy<MetadataContainer?> _metadataContainer;

		/// <summary>
		/// Maps an export's decorated name to its RVA; it holds exports only, and it is filled once
		/// by PopulateNameTable at the end of Open.
		/// </summary>
		private Dictionary<string, uint> _nameTable;
		/// <summary>
		/// Maps an RVA to a symbol, keyed by export address for exports and by thunk RVA for
		/// imports.
		/// </summary>
		private Dictionary<uint, SymbolicReference> _namesByRva;

		/// <summary>
		/// The whole file when Open was given LoadModule; null otherwise or after Unload, in which
		/// case GetStream reads from disk instead.
		/// </summary>
		private byte[] _allBytes;

		#endregion

		internal const int IMAGE_OS2_SIGNATURE = 0x454E;
		internal const int IMAGE_OS2_SIGNATURE_LE = 0x454C;
		internal const int IMAGE_VXD_SIGNATURE = 0x454C;
		internal const int IMAGE_NT_SIGNATURE = 0x00004550;

		// Constants, so that the header classes can name them in their Category attributes.
		public const string LayoutCategoryName = "Layout";
		public const string StateCategoryName = "State";
		public const string PlatformCategoryName = "Platform";
		public const string MemoryCategoryName = "Memory";

		/// <summary>
		/// Defaults to LoadModule, so the whole file is buffered in memory.
		/// </summary>
		public static PeModule Open(string fileName)
		{
			return PeModule.Open(fileName, PeModuleLoadOptions.LoadModule);
		}

		public static PeModule Open(string fileName, PeModuleLoadOptions options)
		{
			if (fileName == null)
				throw new ArgumentNullException("FileName");

			PeModule module = new PeModule(fileName);

			// Without LoadModule, _allBytes stays null and each later GetStream call opens the
			// file again.
			if (options.HasFlag(PeModuleLoadOptions.LoadModule))
			{
				var allBytes = default(byte[]);

				using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					allBytes = new byte[fileStream.Length];
					fileStream.Read(allBytes, 0, allBytes.Length);
				}

				module._allBytes = allBytes;
			}

			using (Stream stream = module.GetStream())
			{
				var serializer = new StructSerializer((Encoding?)null);

				// The layout is attached before it is filled, and each offset is recorded as the
				// parser reaches it.
				var layout = new PeFileLayout();
				module.FileLayout = layout;

				// Read in the DOS header
				var dosHeader = serializer.ReadStruct<DosHeader>(stream);
				module.DosHeader = dosHeader;

				// Confirm we have a valid DOS header and that we have a new header
				if (!dosHeader.IsMagicValid)
					throw new BadImageFormatException("Invalid DOS header magic");

				// A zero offset means the image is DOS-only, with nothing further to parse.
				if (dosHeader.NewExeHeaderOffset == 0u)
					throw new BadImageFormatException("Image does not contain new EXE header");

				// We have a new header, so jump to the start of it
				layout.NewExeHeaderOffset = dosHeader.NewExeHeaderOffset;
				stream.Position = layout.NewExeHeaderOffset;

				// Read in the new header
				var newExeFileHeader = serializer.ReadStruct<NewExeFileHeader>(stream);
				if (newExeFileHeader.Signature != NewExeFileHeader.PeSignature)
					throw new BadImageFormatException("New EXE file header does not contain PE signature");

				module.NewExeFileHeader = newExeFileHeader;

				// Read in the optional header
				var moduleType = PeModuleType.Unknown;
				IOptionalHeader? optionalHeader = null;

				// The optional header begins right after the file header, so its offset is the
				// stream position at this point.
				layout.OptionalHeaderOffset = (uint)stream.Position;

				// The header kind is chosen only when SizeOfOptionalHeader exactly equals one of
				// the two struct sizes; any other size is rejected as unrecognized.
				if (newExeFileHeader.SizeOfOptionalHeader == OptionalHeader32.StructSize)
				{
					optionalHeader = serializer.ReadStruct<OptionalHeader32>(stream);
					moduleType = PeModuleType.Pe32;
				}
				else if (newExeFileHeader.SizeOfOptionalHeader == OptionalHeader64.StructSize)
				{
					optionalHeader = serializer.ReadStruct<OptionalHeader64>(stream);
					moduleType = PeModuleType.Pe32Plus;
				}
				else
				{
					throw new BadImageFormatException("Unrecognized optional header");
				}

				module.OptionalHeader = optionalHeader;
				module.ModuleType = moduleType;

				// Read in the section headers. They follow the optional header as its declared size
				// says, which differs from the position after reading it when the data directory has
				// other than sixteen entries.
				layout.SectionHeaderTableOffset = layout.OptionalHeaderOffset + newExeFileHeader.SizeOfOptionalHeader;
				stream.Position = layout.SectionHeaderTableOffset;
				// The section table has to be read before any RVA is converted, because
				// RvaToFileOffset searches these headers.
				var sectionHeaders = serializer.ReadArray<SectionHeader>(newExeFileHeader.NumberOfSections, stream);
				module.SectionHeaders = sectionHeaders;

				// Load the CLI header
				var cliEntry = module.GetDirectoryEntry(DataDirectoryNumber.ComRuntimeDescriptor);
				if (cliEntry != null)
				{
					layout.Cor20HeaderOffset = module.RvaToFileOffset(cliEntry.VirtualAddress)!.Value!;

					stream.Position = layout.Cor20HeaderOffset;
					var cor20Header = serializer.ReadStruct<Cor20Header>(stream);

					// When the struct size is not valid, Cor20Header stays null and the image is
					// not treated as a CLI assembly.
					if (cor20Header.IsStructSizeValid)
					{
						module.Cor20Header = cor20Header;

						layout.CliMetadataRootOffset = module.RvaToFileOffset(cor20Header.MetaData.VirtualAddress)!.Value!;

						stream.Position = layout.CliMetadataRootOffset;

						var cor20MetadataRootHeader = serializer.ReadStruct<Cor20MetadataRootHeader>(stream);
						if (cor20MetadataRootHeader.IsSignatureValid)
						{
							module.Cor20MetadataRootHeader = cor20MetadataRootHeader;

							// GetCliStreamHeader reads the Cor20MetadataRootHeader property, so
							// the assignment just above must come first.
							var streamHeader = module.GetCliStreamHeader(CliStreamNames.MetadataStreamName);
							if (streamHeader != null)
							{
								// A stream header's Offset is relative to the metadata root, not
								// to the start of the file.
								stream.Position = streamHeader.Offset + layout.CliMetadataRootOffset;
								var cor20MetadataStreamHeader = serializer.ReadStruct<Cor20MetadataStreamHeader>(stream);
								// The rows start right after the row counts, or one double word later
								// when HeapSizes has bit 0x40.
								cor20MetadataStreamHeader.dataOffset = stream.Position + ((cor20MetadataStreamHeader.HeapSizes & 0x40) != 0 ? 4 : 0);

								module.Cor20MetadataStreamHeader = cor20MetadataStreamHeader;
								// This is set only when the whole chain parsed; LoadCliMetadata
								// returns null without it.
								module.IsCliAssembly = true;
							}
						}
					}
				}
			}

			// Reading ExportDirectory and ImportDirectory here runs their lazy loaders, so both
			// are loaded during Open, once the headers and sections are in place.
			module.PopulateNameTable();
			// The base is the preferred ImageBase from the header; RvaToAbsolute, AbsoluteToRva
			// and IsValidAddress all depend on it.
			module.LoadBaseAddress = module.OptionalHeader.ImageBase;

			return module;
		}

		/// <summary>
		/// The full path is kept so that GetStream and ResolveModule still find the file if the
		/// current directory changes; the Lazy loaders are only registered here, and nothing is
		/// read.
		/// </summary>
		protected PeModule(string fileName)
		{
			this.FileName = Path.GetFullPath(fileName);

			_exportDirectory = new Lazy<ExportDirectory?>(LoadExportDirectory);
			_importDirectory = new Lazy<ImportDirectory?>(LoadImportDirectory);
			_resourceRootDirectory = new Lazy<ResourceDirectory?>(LoadResources);
			_metadataContainer = new Lazy<MetadataContainer?>(LoadCliMetadata);
		}

		#region Properties

		public string FileName
		{
			get => this.fileName;
			private set => this.fileName = value;
		}

		public PeModuleType ModuleType
		{
			get => this.moduleType;
			private set => this.moduleType = value;
		}

		public DosHeader DosHeader
		{
			get => this.dosHeader;
			private set => this.dosHeader = value;
		}

		public NewExeFileHeader NewExeFileHeader
		{
			get => this.newExeFileHeader;
			private set => this.newExeFileHeader = value;
		}

		public IOptionalHeader OptionalHeader
		{
			get => this.optionalHeader;
			private set => this.optionalHeader = value;
		}

		public SectionHeader[]? SectionHeaders
		{
			get => this.sectionHeaders;
			private set => this.sectionHeaders = value;
		}

		public PeFileLayout? FileLayout
		{
			get => this.fileLayout;
			private set => this.fileLayout = value;
		}

		#endregion

		/// <summary>
		/// Rebases the RVA from the section's virtual start to its raw data; for example, with
		/// VirtualAddress 0x2000 and PointerToRawData 0x400, RVA 0x2010 maps to file offset 0x410.
		/// The result is null when no section contains the RVA.
		/// </summary>
		public uint? RvaToFileOffset(uint rva)
		{
			var containingSection = this.FindSectionContainingRva(rva);
			return containingSection == null ? null as uint? : (rva - containingSection.VirtualAddress) + containingSection.PointerToRawData;
		}

		/// <summary>
		/// Names are compared with string equality, and when names are duplicated the first section
		/// in table order wins.
		/// </summary>
		public SectionHeader? FindSectionByName(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			if (SectionHeaders == null)
				throw new InvalidOperationException("Sections not loaded");

			foreach (var section in SectionHeaders)
			{
				if (section.Name == name)
					return section;
			}

			return null;
		}

		/// <summary>
		/// Sections are searched in table order, and the first one whose Contains accepts the RVA
		/// is returned.
		/// </summary>
		public SectionHeader? FindSectionContainingRva(uint rva)
		{
			if (SectionHeaders == null)
				throw new InvalidOperationException("Sections not loaded");

			foreach (var section in SectionHeaders)
			{
				if (section.Contains(rva))
				{
					return section;
				}
			}

			return null;
		}

		public long LoadBaseAddress { get => this.loadBaseAddress; private set => this.loadBaseAddress = value; }

		/// <summary>
		/// For example, with a base of 0x400000, RVA 0x1000 gives 0x401000.
		/// </summary>
		public long RvaToAbsolute(uint rva)
		{
			return (long)rva + this.LoadBaseAddress;
		}

		/// <summary>
		/// The cast does no range check, so call IsValidAddress first to reject addresses that fall
		/// outside the image.
		/// </summary>
		public uint AbsoluteToRva(long absolute)
		{
			return (uint)(absolute - this.LoadBaseAddress);
		}

		public bool IsValidAddress(long absoluteAddress)
		{
			long rva = absoluteAddress - this.LoadBaseAddress;
			// A negative difference is rejected before the cast; otherwise it would turn into a
			// large unsigned RVA.
			if (rva < 0L) return false;
			return IsValidRva((uint)rva);
		}

		public bool IsValidRva(uint rva)
		{
			var section = this.FindSectionContainingRva(rva);
			return section != null;
		}

		public bool HasDirectoryEntry(DataDirectoryNumber number)
		{
			return this.GetDirectoryEntry(number) != null;
		}

		public DataDirectoryEntry? GetDirectoryEntry(DataDirectoryNumber number)
		{
			// The enum value is used directly as the index into the data directory array.
			var index = (int)number;
			var entries = this.OptionalHeader.DataDirectory;

			if (index >= entries.Length)
				return null;

			var entry = entries[index];
			// An entry with a zero address counts as absent, whatever its Size says.
			return entry.VirtualAddress == 0u ? null : entry;
		}

		public bool HasExportDirectory => this.HasDirectoryEntry(DataDirectoryNumber.ExportDirectory);
		public bool HasImportDirectory => this.HasDirectoryEntry(DataDirectoryNumber.ImportDirectory);

		public DataDirectoryEntry? ExportDirectoryEntry => GetDirectoryEntry(DataDirectoryNumber.ExportDirectory);
		public DataDirectoryEntry? ImportDirectoryEntry => GetDirectoryEntry(DataDirectoryNumber.ImportDirectory);
		public DataDirectoryEntry? DelayLoadImportDirectoryEntry => GetDirectoryEntry(DataDirectoryNumber.DelayLoadImportDescriptors);
		public DataDirectoryEntry? ResourceDataDirectoryEntry => GetDirectoryEntry(DataDirectoryNumber.ResourceDirectory);

		/// <summary>
		/// Open rejects unknown header sizes, so after Open exactly one of these two is true.
		/// </summary>
		public bool Is64Bit => (this.ModuleType == PeModuleType.Pe32Plus);
		public bool Is32Bit => (this.ModuleType == PeModuleType.Pe32);

		/// <summary>
		/// The disassembler matches the bitness of the optional header; null is returned only for
		/// an Unknown module type.
		/// </summary>
		public IaDisassembler? GetDisassembler()
		{
			if (this.Is64Bit)
				return IaDisassembler.Disassembler64;
			else if (this.Is32Bit)
				return IaDisassembler.Disassembler32;
			else
				return null;
		}

		public ExportDirectory? ExportDirectory => _exportDirectory.Value;

		private ExportDirectory? LoadExportDirectory()
		{
			if (this.ExportDirectoryEntry == null)
				return null;

			return ExportDirectory.LoadFromModule(this);
		}

		private ImportDirectory? LoadImportDirectory()
		{
			if (this.ImportDirectoryEntry == null)
				return null;

			return ImportDirectory.LoadFromModule(this);
		}

		public ImportDirectory? ImportDirectory => _importDirectory.Value;

		public ResourceDirectory? ResourceRootDirectory => _resourceRootDirectory.Value;

		/// <summary>
		/// Each top-level walk starts with an empty visited set.
		/// </summary>
		private ResourceDirectory? EnumerateResourceDirectory(Stream stream, uint rva, ResourcePath? parentPath)
		{
			return this.EnumerateResourceDirectory(stream, rva, parentPath, new HashSet<long>());
		}

		/// <summary>
		/// Walks one directory level at the stream's current position. rva stays the resource root
		/// for the whole walk, because every name and child offset in the tree is relative to it,
		/// and the same value is passed down on each recursion. Directory positions are collected
		/// in visitedOffsets, and reaching the same one twice throws instead of recursing forever.
		/// </summary>
		private ResourceDirectory? EnumerateResourceDirectory(Stream stream, uint rva, ResourcePath? parentPath, HashSet<long> visitedOffsets)
		{
			if (!visitedOffsets.Add(stream.Position))
				throw new BadImageFormatException("Resource directory tree contains a cycle");

			var serializer = new StructSerializer(Encoding.Unicode);

			var resourceDirectoryHeader = serializer.ReadStruct<ResourceDirectoryHeader>(stream);
			// Named entries and ID entries sit together in one array, so the count is the sum of
			// both.
			var resourceDirectoryEntries = serializer.ReadArray<ResourceDirectoryEntry>(resourceDirectoryHeader.NumberOfNamedEntries + resourceDirectoryHeader.NumberOfIdEntries, stream)!;

			var children = new List<ResourceItem>();

			foreach (var entry in resourceDirectoryEntries)
			{
				ResourcePathPart part;

				if (entry.HasName)
				{
					// The high bit marks a name; it is cleared and the rest is added to the root,
					// so NameOrId 0x80000010 points at root + 0x10.
					stream.Position = (long)this.RvaToFileOffset(rva + (entry.NameOrId & ~(1 << 31))).Value;
					var directoryString = serializer.ReadStruct<ResourceDirectoryString>(stream);
					part = new ResourceNamePart(directoryString.Name);
				}
				else
				{
					// The cast keeps only the low 16 bits of the ID.
					part = new ResourceIdPart((short)entry.NameOrId);
				}

				var myPath = (parentPath == null ? new ResourcePath(new[] { part }) : parentPath.Concat(part));
				// The high bit of Offset marks a subdirectory, and it is cleared before rebasing,
				// the same way as for names.
				var absoluteOffset = this.RvaToFileOffset(rva + (entry.Offset & ~(1 << 31))).Value;

				if (entry.IsDirectory)
				{
					stream.Position = (long)absoluteOffset;

					// Moving the stream here is harmless, because the entry array was read in full
					// before the loop began; the visited set is shared so that cycles are caught
					// across levels.
					var subDirectory = this.EnumerateResourceDirectory(stream, rva, myPath, visitedOffsets)!;

					children.Add(subDirectory);
				}
				else
				{
					stream.Position = (long)absoluteOffset;

					var dataEntry = serializer.ReadStruct<ResourceDataEntry>(stream);

					// OffsetToData is passed through exactly as stored, without being converted
					// here.
					var dataDescriptor = new ResourceDataDescriptor(this, myPath, dataEntry.OffsetToData, dataEntry.Size, dataEntry.CodePage);

					children.Add(dataDescriptor);
				}
			}

			// The directory itself carries parentPath, while each of its children carries its own
			// longer path.
			var rootResourceDirectory = new ResourceDirectory(this, parentPath, children);
			return rootResourceDirectory;
		}

		private ResourceDirectory? LoadResources()
		{
			if (this.ResourceDataDirectoryEntry == null)
				return null;

			using (var stream = this.GetStream())
			{
				// The resource directory is the same entry ResourceDataDirectoryEntry
				// checked above.
				var dataDirEntry = this.OptionalHeader.DataDirectory[(int)DataDirectoryNumber.ResourceDirectory];
				var absoluteOffset = this.RvaToFileOffset(dataDirEntry.VirtualAddress)!.Value!;
				stream.Position = absoluteOffset;

				// The root is walked with an empty path, so top-level entries get one-part paths.
				var rootResourceDirectory = this.EnumerateResourceDirectory(stream, dataDirEntry.VirtualAddress, new ResourcePath(new ResourcePathPart[0]));
				return rootResourceDirectory!;
			}
		}

		public bool IsCliAssembly { get => this.isCliAssembly; private set => this.isCliAssembly = value; }

		public Cor20Header? Cor20Header { get => this.cor20Header; private set => this.cor20Header = value; }

		public Cor20MetadataRootHeader? Cor20MetadataRootHeader
		{
			get => this.cor20MetadataRootHeader;
			private set => this.cor20MetadataRootHeader = value;
		}

		public Cor20MetadataStreamHeader? Cor20MetadataStreamHeader
		{
			get => this.cor20MetadataStreamHeader;
			private set => this.cor20MetadataStreamHeader = value;
		}

		/// <summary>
		/// Returns null until the metadata root header has been parsed, so it is safe to call for
		/// non-CLI images.
		/// </summary>
		public Cor20StreamHdr? GetCliStreamHeader(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (this.Cor20MetadataRootHeader == null)
				return null;

			return this.Cor20MetadataRootHeader.GetStreamHeader(name);
		}

		/// <summary>
		/// Reads the string, user-string, blob and GUID heaps, each at its stream offset plus the
		/// metadata root offset, builds a MetadataContainer over them, and then reads the tables
		/// starting from the DataOffset computed in Open.
		/// </summary>
		private MetadataContainer? LoadCliMetadata()
		{
			if (!this.IsCliAssembly)
				return null;

			var cliHeader = this.Cor20MetadataStreamHeader;

			var myFileLayout = this.FileLayout;

			using (var stream = this.GetStream())
			{
				var serializer = new StructSerializer((Encoding?)null);
				var hdr = this.Cor20MetadataRootHeader;

				var stringHeapStreamHeader = hdr!.GetStreamHeader(CliStreamNames.StringStreamName);
				var dataStart = myFileLayout.CliMetadataRootOffset + stringHeapStreamHeader.Offset;
				var dataLen = stringHeapStreamHeader.Size;

				var stringHeap = ReadHeap(stream, dataStart, dataLen);

				var userStringHeapStreamHeader = hdr.GetStreamHeader(CliStreamNames.UserStringStreamName);
				byte[] userStringBytes;

				if (userStringHeapStreamHeader != null)
				{
					var userStringStart = myFileLayout.CliMetadataRootOffset + userStringHeapStreamHeader.Offset;
					var userStringHeapSize = userStringHeapStreamHeader.Size;
					userStringBytes = ReadHeap(stream, userStringStart, userStringHeapSize);
				}
				else
				{
					// A missing user-string heap becomes an empty array; the blob heap below is
					// handled the same way.
					userStringBytes = new byte[0];
				}

				var blobHeapHeader = hdr.GetStreamHeader(CliStreamNames.BlobStreamName);
				byte[] blobBytes;

				if (blobHeapHeader != null)
				{
					var blobHeapStart = myFileLayout.CliMetadataRootOffset + blobHeapHeader.Offset;
					var blobHeapLen = blobHeapHeader.Size;
					blobBytes = ReadHeap(stream, blobHeapStart, blobHeapLen);
				}
				else
				{
					blobBytes = new byte[0];
				}

				var guidHeapHeader = hdr.GetStreamHeader(CliStreamNames.GuidStreamName);
				var guidHeapStart = myFileLayout.CliMetadataRootOffset + guidHeapHeader.Offset;
				var guidHeapLen = guidHeapHeader.Size;

				var guidHeap = ReadHeap(stream, guidHeapStart, guidHeapLen);

				var metadataContainer = new MetadataContainer(cliHeader!.HasLargeStringHeap, stringHeap, true,
					userStringBytes, cliHeader.HasLargeBlobHeap,
					blobBytes, cliHeader.HasLargeGuidHeap, guidHeap,
					MetadataOptions.ResolveInvalidStringsToNull | MetadataOptions.ResolveInvalidUserStringsToNull | MetadataOptions.ResolveInvalidBlobsToNull);

				// Now populate our tables

				// Move the stream ahead to the tables heap
				stream.Position = cliHeader.DataOffset;

				var reader = new MetadataReader(stream, metadataContainer, MetadataReaderOptions.AllowInvalidIndex);

				// Every table gets its rows before any is read, because the width of an index
				// column depends on the row counts of the tables it points into, later ones included.
				// A table that cannot be read makes the metadata unreadable as a whole, rather than
				// leaving that table and every later one silently empty.
				try
				{
					// TableNumbers and Rows are parallel arrays, so index i pairs a table with its
					// row count.
					var tableNumbers = cliHeader.TableNumbers;
					for (var i = 0; i < cliHeader.TableCount; i++)
					{
						var metadataTable = metadataContainer.GetTable(tableNumbers[i]) ?? throw new BadImageFormatException("Unsupported metadata table " + tableNumbers[i]);
						metadataTable.Populate((int)cliHeader.Rows[i]);
					}

					for (var i = 0; i < cliHeader.TableCount; i++)
						reader.ReadTable(metadataContainer.GetTable(tableNumbers[i]));
				}
				catch (Exception ex) when (!(ex is BadImageFormatException))
				{
					throw new BadImageFormatException("Metadata tables could not be read", ex);
				}

				return metadataContainer;
			}
		}

		/// <summary>
		/// The bounds are checked with a subtraction so that start + size cannot overflow; for
		/// example, with a 1000-byte stream, start 900 and size 200, the check sees 200 &gt; 100
		/// and throws.
		/// </summary>
		private static byte[] ReadHeap(Stream stream, long start, long size)
		{
			if (start < 0L || size < 0L || start > stream.Length || size > stream.Length - start)
				throw new BadImageFormatException("Metadata heap extends beyond end of image");

			var heap = new byte[size];
			stream.Position = start;
			stream.Read(heap, 0, (int)size);
			return heap;
		}

		public MetadataContainer MetadataContainer => _metadataContainer.Value;

		/// <summary>
		/// Exports without a decorated name are skipped. Each import is recorded under its thunk
		/// RVA, and an unnamed import gets "#" plus its ordinal, so ordinal 12 becomes "#12".
		/// Imports are written after exports, so on a shared RVA the import wins, and for a
		/// repeated name the last entry wins.
		/// </summary>
		private void PopulateNameTable()
		{
			var namesByRva = new Dictionary<uint, SymbolicReference>();
			var nameTable = new Dictionary<string, uint>();

			if (this.ExportDirectory != null)
			{
				foreach (var ef in this.ExportDirectory.Exports)
				{
					if (ef.DecoratedName != null)
					{
						namesByRva[ef.Rva] = new SymbolicReference(ef.DecoratedName, 0, null);
						nameTable[ef.DecoratedName] = ef.Rva;
					}
				}
			}

			if (this.ImportDirectory != null)
			{
				foreach (var mod in this.ImportDirectory.ImportedModules)
				{
					foreach (var func in mod.Functions)
					{
						var name = func.DecoratedName ?? ("#" + func.Ordinal);
						namesByRva[func.ThunkRva] = new SymbolicReference(name, 0, mod.ModuleName);
					}
				}
			}

			this._namesByRva = namesByRva;
			this._nameTable = nameTable;
		}

		public SymbolicReference? LookupSymbolicReference(uint rva)
		{
			// When the RVA has no recorded export or import, TryGetValue leaves the default value,
			// and that is what is returned.
			this._namesByRva.TryGetValue(rva, out var symbolicName);
			return symbolicName;
		}

		public uint ResolveExportName(string exportName)
		{
			if (exportName == null)
				throw new ArgumentNullException(nameof(exportName));

			// An unknown name gives 0, which cannot be told apart from an export at RVA 0.
			this._nameTable.TryGetValue(exportName, out var ret);
			return ret;
		}

		public NativeProcedureInfo? GetProcedureAtRva(uint rva)
		{
			// An RVA in no section has no procedure, which callers test for with null; the name is
			// the export or import recorded at the RVA, if any.
			if (!this.IsValidRva(rva))
				return null;

			// The name is the recorded export or import at this RVA, or null when there is none.
			var ret = new NativeProcedureInfo(this, rva, this.LookupSymbolicReference(rva)?.SymbolName);
			return ret;
		}

		public string? ResolveModule(string moduleName)
		{
			if (moduleName == null)
				throw new ArgumentNullException(nameof(moduleName));

			// look in a few places... The search path is PATH, split the platform's way: Linux
			// names the variable in capitals, and it may be missing.
			var dllDirectories = new[] {
				Path.GetDirectoryName(this.FileName),
				Environment.SystemDirectory,
				Environment.GetFolderPath(Environment.SpecialFolder.Windows)
			}.Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator));

			foreach (var dir in dllDirectories)
			{
				// Skips a null directory name, such as for a file at a root, and empty PATH
				// segments such as the one in "a;;b".
				if (string.IsNullOrEmpty(dir))
					continue;

				var path = Path.Combine(dir, moduleName);
				if (File.Exists(path))
					return path;
			}

			// give up
			return null;
		}

		/// <summary>
		/// Each call returns a new stream that the caller must dispose.
		/// </summary>
		public Stream GetStream()
		{
			var allBytes = this._allBytes;

			if (allBytes != null)
				return new MemoryStream(allBytes);
			else
				return new FileStream(this.FileName, FileMode.Open, FileAccess.Read);
		}

		/// <summary>
		/// Clears the buffer so later reads go to disk; values the Lazy loaders have already built
		/// are kept.
		/// </summary>
		public void Unload() => this._allBytes = null!;

		/// <summary>
		/// Reads the SizeOfRawData bytes at PointerToRawData; an unknown section name throws rather
		/// than returning null.
		/// </summary>
		public byte[]? ReadSectionData(string sectionName)
		{
			if (sectionName == null)
				throw new ArgumentNullException(nameof(sectionName));

			var section = FindSectionByName(sectionName);
			if (section == null)
				throw new ArgumentException("Invalid section name");

			byte[] bytes;

			using (var stream = GetStream())
			{
				if (section.SizeOfRawData > stream.Length)
					throw new BadImageFormatException("Section data exceeds image size");

				bytes = new byte[section.SizeOfRawData];
				stream.Position = section.PointerToRawData;
				stream.Read(bytes, 0, (int)section.SizeOfRawData);
			}

			return bytes;
		}

		/// <summary>
		/// Returns false only when no section holds the RVA. The offset is taken within the
		/// section's raw data, so VirtualAddress 0x3000 with RVA 0x3008 reads from byte 8. The same
		/// bytes are read both as an Int32 and as a possible string.
		/// </summary>
		public bool ReadInitializedData(uint rva, out int int32Value, out string? stringValue)
		{
			int32Value = 0;
			stringValue = null;

			var section = this.FindSectionContainingRva(rva);
			if (section == null)
				return false;

			var off = rva - section.VirtualAddress;
			var bytes = this.ReadSectionData(section.Name);

			// Convert to Int32
			int32Value = BitConverter.ToInt32(bytes, (int)off);

			// Convert to String?
			var stream = new MemoryStream(bytes);
			stream.Position = off;
			var scannedString = StringScanner.TryReadString(stream, -1L);
			if (scannedString != null)
				stringValue = scannedString.Value.Text;

			return true;
		}
	}

	/// <summary>
	/// Shows a header timestamp as a date string for property views; the only target type it
	/// accepts is string.
	/// </summary>
	internal class TimeDateStampConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type? destinationType)
		{
			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));

			var ret = (destinationType == SystemTypes.String);
			return ret;
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
			object? value, Type? destinationType)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (destinationType == null)
				throw new ArgumentNullException(nameof(destinationType));

			if (destinationType != SystemTypes.String)
				throw new InvalidOperationException("Can only convert to string");

			var stamp = (uint)value;
			// The stamp counts seconds after NewExeFileHeader.Epoch, so a stamp of 3600 is one
			// hour after it.
			var ms = NewExeFileHeader.Epoch + TimeSpan.FromSeconds((double)stamp);

			return ms.ToString();
		}
	}
}
