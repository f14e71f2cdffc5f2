/*
 * Opens the 32-bit native sample DLL with PeModule and checks what the reader extracts from it:
 * headers and sections, the RVA-to-file-offset mapping, exports and imports, the dialog and bitmap
 * resources, embedded strings, symbol loading, and the rejection of files that are not images.
 * Each test opens the file anew, and the expected values belong to that particular build of the
 * sample. The resource tests walk the tree by type, then name, then language, and each of those
 * levels holds a single entry.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Melravik.Mirror.PeFormat;
using Melravik.Mirror.PeFormat.Resources;
using Melravik.Mirror.PeFormat.Symbols;
using Xunit;

namespace AssemblyAnalyzer.Tests.Mirror
{
    public class PeModuleTests
    {
        /// <summary>
        /// A 32-bit DLL built from Data/NativeSample.c and NativeSample.rc.
        /// </summary>
        internal static readonly string NativeSamplePath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mirror", "Data", "NativeSample.dll");

        [Fact]
        public void NativeModuleListsItsSectionsExportsAndImports()
        {
            var module = PeModule.Open(NativeSamplePath);

            Assert.True(module.Is32Bit);
            // 0x14C is the IMAGE_FILE_MACHINE_I386 value of the COFF header.
            Assert.Equal(0x14C, module.NewExeFileHeader.Machine);
            Assert.Equal(0x65E00000, module.LoadBaseAddress);
            Assert.Equal(new[] { ".text", ".rdata", ".edata", ".idata", ".rsrc", ".reloc" }, module.SectionHeaders.Select(s => s.Name));
            // .text starts at RVA 0x1000 with its raw data at file offset 0x400, so RVA 0x1010
            // maps to 0x1010 - 0x1000 + 0x400 = 0x410.
            Assert.Equal(0x410u, module.RvaToFileOffset(0x1010));
            Assert.False(module.IsCliAssembly);

            var exports = module.ExportDirectory.Exports;
            Assert.Equal(new[] { "Add", "GetGreeting" }, exports.Select(e => e.DecoratedName));
            Assert.Equal(new[] { 1, 2 }, exports.Select(e => e.Ordinal));
            // Export names resolve to an RVA, here 0x1000, rather than to the load base plus that
            // RVA.
            Assert.Equal(0x1000u, module.ResolveExportName("Add"));

            var kernel32 = Assert.Single(module.ImportDirectory.ImportedModules);
            Assert.Equal("KERNEL32.dll", kernel32.ModuleName);
            var sleep = Assert.Single(kernel32.Functions);
            Assert.Equal("Sleep", sleep.DecoratedName);
            // The thunk RVA of an import leads back to the module that supplies the function.
            Assert.Equal("KERNEL32.dll", module.LookupSymbolicReference(sleep.ThunkRva).ModuleName);
            Assert.Null(module.ResolveModule("KERNEL32.dll"));
        }

        [Fact]
        public void DialogResourceParsesIntoItsTemplate()
        {
            var resources = PeModule.Open(NativeSamplePath).ResourceRootDirectory;
            var dialogs = (ResourceDirectory)resources.Items.Single(i => i.PredefinedType == ResourceType.Dialog);
            var dialog = (ResourceDataDescriptor)((ResourceDirectory)dialogs.Items.Single()).Items.Single();

            // The path lists type, name and language: 5 is the dialog resource type, 101 the
            // dialog's id and 1033 the language id that maps to en-US.
            Assert.Equal("5/101/1033", dialog.Path.ToString());
            Assert.Equal("en-US", dialog.Culture.Name);
            var template = (DialogTemplate)dialog.LoadObject();
            Assert.True(template.IsExtended);
            Assert.Equal("Sample", template.Title);
            Assert.Equal(new short[] { 10, 20, 200, 100 }, new[] { template.X, template.Y, template.Width, template.Height });
            Assert.Equal("MS Shell Dlg", template.FontName);
            Assert.Equal(8, template.FontPointSize);
            Assert.Equal(new[] { "Button", "Static" }, template.Items.Select(i => i.ItemType.ToString()));
            Assert.Equal(new[] { "OK", "Hello" }, template.Items.Select(i => i.Text));
            Assert.Equal(new[] { 1, 1001 }, template.Items.Select(i => i.Id));
        }

        [Fact]
        public void BitmapResourceComesAsBmpFile()
        {
            var resources = PeModule.Open(NativeSamplePath).ResourceRootDirectory;
            var bitmaps = (ResourceDirectory)resources.Items.Single(i => i.PredefinedType == ResourceType.Bitmap);
            var bitmap = (ResourceDataDescriptor)((ResourceDirectory)bitmaps.Items.Single()).Items.Single();

            var expected = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(NativeSamplePath), "Pixel.bmp"));
            Assert.Equal(expected, bitmap.GetData());
        }

        [Fact]
        public void StringScanFindsAsciiAndUtf16Text()
        {
            var module = PeModule.Open(NativeSamplePath);
            var steps = 0;
            // The progress callback only counts its calls; the assertion below expects one call
            // per two bytes of .rdata.
            var rdata = StringScanner.Scan(new MemoryStream(module.ReadSectionData(".rdata")), read => steps++).ToArray();
            var rsrc = StringScanner.Scan(new MemoryStream(module.ReadSectionData(".rsrc")), read => { }).Select(s => s.Text);

            Assert.Equal("Hello from the sample", rdata[0].Text);
            Assert.Equal(0, rdata[0].StartOffset);
            Assert.Equal(module.SectionHeaders[1].SizeOfRawData / 2, (uint)steps);
            Assert.Contains("MS Shell Dlg", rsrc);
            // Reading initialized data at RVA 0x2000 must give the same text that the scan found
            // at offset 0 of .rdata.
            Assert.True(module.ReadInitializedData(0x2000, out _, out var text));
            Assert.Equal("Hello from the sample", text);
            // A 0x01 byte before the terminator must make the read return null rather than text.
            Assert.Null(StringScanner.TryReadString(new MemoryStream(new byte[] { 0x41, 0x01, 0 }), -1));
        }

        [Fact]
        public void SymbolsFailToLoadWithoutPdbAndNamesStayDecorated()
        {
            // Loading symbols for the sample is expected to fail with a COMException carrying the
            // specific error code checked below.
            var error = Assert.Throws<COMException>(() => SymbolProvider.Default.LoadSymbolsForModule(NativeSamplePath));
            Assert.Equal(unchecked((int)0x806D0005), error.ErrorCode);

            // dbghelp.dll exists only on Windows; elsewhere the decorated name comes back.
            Assert.Equal("?Add@@YAHHH@Z", DebugHelper.UndecorateSymbolName("?Add@@YAHHH@Z", UndecorateOptions.UNDNAME_COMPLETE));
        }

        [Fact]
        public void OpenRejectsFilesThatAreNoPeImages()
        {
            var file = Path.GetTempFileName();
            try
            {
                // 108 ASCII bytes that do not begin with an MZ header are rejected as a bad image.
                File.WriteAllText(file, string.Concat(Enumerable.Repeat("Not a portable executable. ", 4)), Encoding.ASCII);
                Assert.Throws<BadImageFormatException>(() => PeModule.Open(file));

                // The first 0x100 bytes of the real DLL pass the format check but run out, so
                // reading fails with EndOfStreamException instead.
                File.WriteAllBytes(file, File.ReadAllBytes(NativeSamplePath).Take(0x100).ToArray());
                Assert.Throws<EndOfStreamException>(() => PeModule.Open(file));
            }
            finally
            {
                // The temporary file is deleted even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
