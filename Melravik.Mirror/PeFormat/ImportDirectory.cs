/*
 * Reads a module's import directory into a list of imported modules, each with the functions it
 * imports. LoadFromModule walks the descriptor array from the RVA in the module's import directory
 * entry. For each descriptor it reads the module name, then the thunk array up to a zero thunk. It
 * turns each thunk into an ImportedFunction, either by ordinal or by name and hint. Every RVA goes
 * through FileOffset, and one stream from the module serves all reads, so each read first sets the
 * stream position.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// The import directory: one descriptor per imported module, up to an all-zero one.
    /// </summary>
    public class ImportDirectory
    {
        /// <summary>
        /// Only LoadFromModule builds instances.
        /// </summary>
        private ImportDirectory(IList<ImportedModule> importedModules)
        {
            this.ImportedModules = importedModules;
        }

        public IList<ImportedModule> ImportedModules { get; private set; }

        /// <summary>
        /// Reads the import directory that the module's data directory names.
        /// </summary>
        public static ImportDirectory LoadFromModule(PeModule module)
        {
            if (module == null)
                throw new ArgumentNullException(nameof(module));

            var entry = module.ImportDirectoryEntry;
            // A module with no import entry gives null rather than an empty directory, so callers
            // must check for null.
            if (entry == null)
                return null;

            var serializer = new StructSerializer(null);
            // A thunk is as wide as a pointer: four bytes in PE32, eight in PE32+.
            var thunkSize = module.Is64Bit ? 8u : 4u;
            var modules = new List<ImportedModule>();
            using (var stream = module.GetStream())
            {
                var descriptorOffset = FileOffset(module, entry.VirtualAddress);
                while (true)
                {
                    stream.Position = descriptorOffset;
                    var importedModule = serializer.ReadStruct<ImportedModule>(stream);
                    // The next descriptor's offset is saved here because the name and thunk reads
                    // below move the stream.
                    descriptorOffset = stream.Position;
                    // Only Name and FirstThunk are tested for the terminator; a descriptor with
                    // just those two zero ends the walk.
                    if (importedModule.Name == 0 && importedModule.FirstThunk == 0)
                        break;

                    stream.Position = FileOffset(module, importedModule.Name);
                    importedModule.moduleName = serializer.ReadZeroTerminatedString(stream);

                    // The lookup table keeps the names after binding overwrites the address table;
                    // old linkers leave it out, and then the address table is read.
                    var lookupTable = importedModule.OriginalFirstThunk != 0 ? importedModule.OriginalFirstThunk : importedModule.FirstThunk;
                    stream.Position = FileOffset(module, lookupTable);
                    var thunks = new List<ulong>();
                    for (var thunk = ReadThunk(serializer, stream, thunkSize); thunk != 0; thunk = ReadThunk(serializer, stream, thunkSize))
                        thunks.Add(thunk);

                    var functions = new List<ImportedFunction>();
                    // The import-by-ordinal flag is the thunk's top bit: 1UL << 31 = 0x80000000
                    // for PE32, and 1UL << 63 for PE32+.
                    var ordinalFlag = 1UL << (int)(thunkSize * 8 - 1);
                    for (var i = 0; i < thunks.Count; i++)
                    {
                        // The slot RVA always counts from FirstThunk, even when the names came
                        // from the lookup table: FirstThunk 0x2000, i = 3, PE32 gives 0x200C.
                        var thunkRva = importedModule.FirstThunk + (uint)i * thunkSize;
                        if ((thunks[i] & ordinalFlag) != 0)
                        {
                            // The ordinal is the thunk's low word: thunk 0x80000010 gives ordinal
                            // 16.
                            functions.Add(new ImportedFunction(null, (int)(thunks[i] & 0xFFFF), thunkRva));
                        }
                        else
                        {
                            // IMAGE_IMPORT_BY_NAME: a hint word, then the name.
                            stream.Position = FileOffset(module, (uint)(thunks[i] & 0x7FFFFFFF));
                            // The name's RVA came from the thunk's low 31 bits; the hint word read
                            // here becomes the function's Ordinal, and the name string follows it
                            // directly.
                            var hint = serializer.ReadStruct<ushort>(stream);
                            functions.Add(new ImportedFunction(serializer.ReadZeroTerminatedString(stream), hint, thunkRva));
                        }
                    }

                    importedModule.functions = functions.ToArray();
                    modules.Add(importedModule);
                }
            }

            // A directory whose first descriptor is the terminator yields zero modules, not null.
            return new ImportDirectory(modules.ToArray());
        }

        private static ulong ReadThunk(StructSerializer serializer, Stream stream, uint thunkSize)
        {
            // A four-byte thunk is widened to ulong, so one ordinal-flag test serves both widths.
            return thunkSize == 8 ? serializer.ReadStruct<ulong>(stream) : serializer.ReadStruct<uint>(stream);
        }

        private static long FileOffset(PeModule module, uint rva)
        {
            // An RVA that maps into no section yields null here and becomes a
            // BadImageFormatException, so a bad RVA stops the whole load.
            var offset = module.RvaToFileOffset(rva);
            if (offset == null)
                throw new BadImageFormatException("Import directory RVA 0x" + rva.ToString("X8") + " is in no section");
            return offset.Value;
        }
    }
}
