/*
 * Checks the Mirror metadata reader against System.Reflection and against a hand-built table row.
 * The first test opens a real assembly file with PeModule and compares its headers, stream names,
 * table row counts, module version id, type names and method count with what reflection reports.
 * The second feeds one TypeDef row through MetadataReader to show that coded index widths depend
 * on another table's row count. The third finds this class's Answer constant and reads it back
 * through MetadataRowDescriptor.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata;
using Melravik.Mirror.PeFormat;
using Xunit;

namespace AssemblyAnalyzer.Tests.Mirror
{
    public class MetadataTests
    {
        /// <summary>
        /// Compiled into a Constant table row holding 42, which the descriptor test finds through
        /// this field's name.
        /// </summary>
        private const int Answer = 42;

        [Theory]
        [InlineData(typeof(MetadataTests))]
        [InlineData(typeof(object))]
        public void ManagedModuleMatchesReflection(Type sample)
        {
            var assembly = sample.Assembly;
            var module = PeModule.Open(assembly.Location);
            assembly.ManifestModule.GetPEKind(out var kind, out var machine);

            Assert.Equal((int)machine, module.NewExeFileHeader.Machine);
            Assert.Equal(kind.HasFlag(PortableExecutableKinds.PE32Plus), module.Is64Bit);
            Assert.Contains(".text", module.SectionHeaders.Select(s => s.Name));
            Assert.True(module.IsCliAssembly && module.Cor20Header.IsStructSizeValid);
            Assert.Equal(assembly.ImageRuntimeVersion, module.Cor20MetadataRootHeader.Version);
            Assert.Subset(module.Cor20MetadataRootHeader.StreamHeaders.Select(h => h.Name).ToHashSet(),
                new[] { "#~", "#Strings", "#US", "#GUID", "#Blob" }.ToHashSet());

            var metadata = module.MetadataContainer;
            var header = module.Cor20MetadataStreamHeader;
            // Each row count listed in the #~ stream header must match the container's count for
            // the table at the same position.
            Assert.Equal(header.Rows.Select(r => (int)r), header.TableNumbers.Select(metadata.GetRowCount));
            Assert.Equal(assembly.ManifestModule.ModuleVersionId, metadata.ModuleTable[0].Mvid.Guid);
            // Row 1 is <Module>, which reflection does not list.
            var typeNames = metadata.TypeDefTable.Skip(1).Select(t => metadata.GetString(t.TypeName)).OrderBy(n => n, StringComparer.Ordinal);
            var types = assembly.GetTypes();
            Assert.Equal(types.Select(t => t.Name).OrderBy(n => n, StringComparer.Ordinal), typeNames);
            const BindingFlags declared = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            // Each declared method and constructor, static or instance, public or not, is expected
            // to have exactly one MethodDef row.
            Assert.Equal(types.Sum(t => t.GetMethods(declared).Length + t.GetConstructors(declared).Length), metadata.MethodDefTable.RowCount);
        }

        [Fact]
        public void IndexWidthsFollowTheRowCountsOfLaterTables()
        {
            // TypeDef.Extends can point into TypeSpec, a later table; with 20000 TypeSpec rows it
            // takes four bytes.
            var metadata = new MetadataContainer(false, new byte[1], false, new byte[0], false, new byte[1], false, new byte[0], MetadataOptions.None);
            // 20000 is above 2^14, the most rows a two-byte TypeDefOrRef index can address once
            // two bits hold the table tag.
            metadata.TypeSpecTable.Populate(20000);
            metadata.TypeDefTable.Populate(1);
            // Read as Flags 0x00100001, TypeName and Namespace of two bytes each, Extends
            // 0x0001387E in four bytes, then FieldList and MethodList of two bytes each; the
            // trailing 0xFF must stay unread.
            var row = new byte[] { 1, 0, 0x10, 0, 0, 0, 0, 0, 0x7E, 0x38, 1, 0, 1, 0, 1, 0, 0xFF };
            var stream = new MemoryStream(row);

            new MetadataReader(stream, metadata, MetadataReaderOptions.None).ReadTable(metadata.TypeDefTable);

            Assert.Equal(16, stream.Position);
            // 0x0001387E has tag bits 2, which selects TypeSpec, and 0x1387E >> 2 gives row
            // 0x4E1F.
            Assert.Equal(new CodedIndex(MetadataTableNumber.TypeSpec, 0x4E1F), metadata.TypeDefTable[0].Extends);
            Assert.Equal(TypeAttributes.Public | TypeAttributes.BeforeFieldInit, metadata.TypeDefTable[0].Flags);
        }

        [Fact]
        public void RowDescriptorResolvesIndexesAndFormatsConstants()
        {
            var metadata = PeModule.Open(typeof(MetadataTests).Assembly.Location).MetadataContainer;
            // FindIndex is zero-based while metadata row numbers start at 1, hence the + 1.
            var field = metadata.FieldTable.Rows.ToList().FindIndex(f => metadata.GetString(f.Name) == nameof(Answer)) + 1;
            var constant = metadata.ConstantTable.Single(c => c.Parent.TableNumber == MetadataTableNumber.Field && c.Parent.RowNumber == field);

            var row = new MetadataRowDescriptor(constant, metadata, null);
            var properties = row.GetProperties();

            Assert.Equal(SignatureElementType.Int32, properties["Type"].GetValue(row));
            Assert.Equal("42 [0x0000002A]", properties.Cast<PropertyDescriptor>().Single(p => p.DisplayName == "Value (formatted)").GetValue(row));
            var parent = (MetadataRowDescriptor)properties["Parent"].GetValue(row);
            Assert.Equal(nameof(Answer), parent.GetProperties()["Name"].GetValue(parent));
        }
    }
}
