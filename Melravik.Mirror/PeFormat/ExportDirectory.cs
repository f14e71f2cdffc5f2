using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// The export directory table (IMAGE_EXPORT_DIRECTORY) and the functions it exports.
    /// </summary>
    [Description("Export directory")]
    public class ExportDirectory : PeHeaderStruct
    {
        private IList<ExportedFunction> exports;

        [Category(PeModule.StateCategoryName)]
        public uint Characteristics { get; private set; }

        [Category(PeModule.StateCategoryName)]
        [TypeConverter(typeof(TimeDateStampConverter))]
        public uint TimeDateStamp { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MajorVersion { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MinorVersion { get; private set; }

        /// <summary>
        /// RVA of the module's own name.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public uint Name { get; private set; }

        /// <summary>
        /// The ordinal of the first entry of the address table.
        /// </summary>
        [Category(PeModule.LayoutCategoryName)]
        public uint Base { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint NumberOfFunctions { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint NumberOfNames { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint AddressOfFunctions { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint AddressOfNames { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public uint AddressOfNameOrdinals { get; private set; }

        /// <summary>
        /// The exported functions in ordinal order; unused address table slots are left out.
        /// </summary>
        public IList<ExportedFunction> Exports
        {
            get { return exports; }
        }

        /// <summary>
        /// Reads the export directory that the module's data directory names.
        /// </summary>
        public static ExportDirectory LoadFromModule(PeModule module)
        {
            if (module == null)
                throw new ArgumentNullException(nameof(module));

            var entry = module.ExportDirectoryEntry;
            if (entry == null)
                return null;

            var serializer = new StructSerializer(null);
            using (var stream = module.GetStream())
            {
                stream.Position = FileOffset(module, entry.VirtualAddress);
                var directory = serializer.ReadStruct<ExportDirectory>(stream);

                stream.Position = FileOffset(module, directory.AddressOfFunctions);
                var functionRvas = serializer.ReadArray<uint>((int)directory.NumberOfFunctions, stream);

                // Names are optional: the name table and the ordinal table map each name to an index
                // of the address table.
                var names = new Dictionary<int, string>();
                if (directory.NumberOfNames > 0)
                {
                    stream.Position = FileOffset(module, directory.AddressOfNames);
                    var nameRvas = serializer.ReadArray<uint>((int)directory.NumberOfNames, stream);
                    stream.Position = FileOffset(module, directory.AddressOfNameOrdinals);
                    var nameOrdinals = serializer.ReadArray<ushort>((int)directory.NumberOfNames, stream);
                    for (var i = 0; i < nameRvas.Length; i++)
                    {
                        stream.Position = FileOffset(module, nameRvas[i]);
                        names[nameOrdinals[i]] = serializer.ReadZeroTerminatedString(stream);
                    }
                }

                var exports = new List<ExportedFunction>();
                for (var i = 0; i < functionRvas.Length; i++)
                {
                    var rva = functionRvas[i];
                    if (rva == 0)
                        continue;

                    names.TryGetValue(i, out var name);
                    // An address inside the export directory itself points at a "DLL.Function"
                    // forwarder string rather than at code.
                    var isForwarded = rva >= entry.VirtualAddress && rva - entry.VirtualAddress < entry.Size;
                    exports.Add(new ExportedFunction(name, rva, (int)(directory.Base + i), isForwarded));
                }

                directory.exports = exports.ToArray();
                return directory;
            }
        }

        private static long FileOffset(PeModule module, uint rva)
        {
            var offset = module.RvaToFileOffset(rva);
            if (offset == null)
                throw new BadImageFormatException("Export directory RVA 0x" + rva.ToString("X8") + " is in no section");
            return offset.Value;
        }
    }
}
