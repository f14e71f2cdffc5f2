/*
 * Numbers the PE data directory entries by their fixed positions 0 to 14. Each entry has a
 * readable label in a Description attribute, which can be read back through reflection or
 * System.ComponentModel.
 */
using System.ComponentModel;

namespace Melravik.Mirror.PeFormat
{
    public enum DataDirectoryNumber
    {
        [Description("Export table")]
        ExportDirectory = 0,
        [Description("Import directory")]
        ImportDirectory = 1,
        [Description("Resource directory")]
        ResourceDirectory = 2,
        [Description("Exception directory")]
        ExceptionDirectory = 3,
        /// <summary>
        /// In the PE format this entry holds a file offset rather than an RVA.
        /// </summary>
        [Description("Security directory")]
        SecurityDirectory = 4,
        [Description("Base relocation table")]
        BaseRelocationTable = 5,
        [Description("Debug directory")]
        DebugDirectory = 6,
        [Description("Architecture-specific data")]
        ArchitectureSpecificData = 7,
        [Description("RVA of GP")]
        GlobalPointer = 8,
        [Description("TLS directory")]
        ThreadLocalStorageDirectory = 9,
        [Description("Load configuration directory")]
        LoadConfigurationDirectory = 10,
        [Description("Bound import directory")]
        BoundImportDirectory = 11,
        [Description("Import address table")]
        ImportAddressTable = 12,
        [Description("Delay-load import descriptors")]
        DelayLoadImportDescriptors = 13,
        /// <summary>
        /// Entry 14 locates the CLI header of a managed image.
        /// </summary>
        [Description("COM runtime descriptor")]
        ComRuntimeDescriptor = 14
    }
}
