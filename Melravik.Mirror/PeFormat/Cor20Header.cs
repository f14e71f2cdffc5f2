using System.ComponentModel;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// The 72-byte CLI header of a managed image (ECMA-335 II.25.3.3, IMAGE_COR20_HEADER).
    /// </summary>
    [Description("CLI header")]
    public class Cor20Header : PeHeaderStruct
    {
        /// <summary>
        /// The header's size, which its Cb field repeats.
        /// </summary>
        public const int StructSize = 72;

        [Category(PeModule.LayoutCategoryName)]
        public uint Cb { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MajorRuntimeVersion { get; private set; }

        [Category(PeModule.PlatformCategoryName)]
        public ushort MinorRuntimeVersion { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public DataDirectoryEntry MetaData { get; private set; }

        [Category(PeModule.StateCategoryName)]
        public CorImageFlags Flags { get; private set; }

        /// <summary>
        /// A MethodDef or File token, or the RVA of a native entry point with
        /// <see cref="CorImageFlags.NativeEntryPoint"/>.
        /// </summary>
        [Category(PeModule.StateCategoryName)]
        public uint EntryPointTokenOrRva { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public DataDirectoryEntry Resources { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public DataDirectoryEntry StrongNameSignature { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public DataDirectoryEntry CodeManagerTable { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public DataDirectoryEntry VTableFixups { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public DataDirectoryEntry ExportAddressTableJumps { get; private set; }

        [Category(PeModule.LayoutCategoryName)]
        public DataDirectoryEntry ManagedNativeHeader { get; private set; }

        public bool IsStructSizeValid
        {
            get { return Cb == StructSize; }
        }
    }
}
