/*
 * Renders procedures of the native sample DLL through DisassemblyDocumentBuilder into a writer
 * that records plain text and the object behind each member reference. One test checks the
 * disassembly listing of the Add export and the other the one-statement-a-line source view of
 * GetGreeting; a null procedure must produce no output.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssemblyAnalyzer.Tests.Mirror;
using Melravik.Mirror.Ia32;
using Melravik.Mirror.PeFormat;
using Melravik.PeInspector;
using Melravik.PeInspector.Reflection;
using Xunit;

namespace AssemblyAnalyzer.Tests.Native
{
    public class DisassemblyDocumentTests
    {
        /// <summary>
        /// Keeps the text and the targets of the references.
        /// </summary>
        private class RecordingWriter : ICodeWriter
        {
            public readonly StringWriter Text = new StringWriter();
            public readonly List<object> Targets = new List<object>();
            public void WriteText(string text) => Text.Write(text);
            public void WriteText(string text, CodeTextType type) => Text.Write(text);
            /// <summary>
            /// Only member references record a target, in the order they are written, which the
            /// indexed Targets assertions depend on.
            /// </summary>
            public void WriteMemberReference(object member, string text) { Targets.Add(member); Text.Write(text); }
            public void WriteMemberReference(object member, string text, CodeTextType type) => WriteMemberReference(member, text);
            public void WriteLineBreak() => Text.WriteLine();
            /// <summary>
            /// Indentation calls are ignored, so the text holds no leading whitespace.
            /// </summary>
            public void Indent() { }
            public void Outdent() { }
            public void EnsureIndent() { }
        }

        [Fact]
        public void ExportListsItsBlocksWithReferencesIntoTheModule()
        {
            var module = PeModule.Open(PeModuleTests.NativeSamplePath);
            var writer = new RecordingWriter();
            DisassemblyDocumentBuilder.BuildDisassemblyDocument(module.GetProcedureAtRva(module.ResolveExportName("Add")), writer);

            // WriteLine may emit \r\n; splitting on \n and trimming the line ends removes the \r
            // and any padding.
            var lines = writer.Text.ToString().Split('\n').Select(l => l.TrimEnd()).ToArray();
            // Each line shows the load base plus the RVA (0x65E00000 + 0x1000), then the
            // instruction bytes, then the mnemonic.
            Assert.Equal("65E01000  56                    push esi", lines[0]);
            Assert.Equal("65E0100F  7E 0A                 jle 65E0101B", lines[6]);
            // An empty line follows the conditional jump and separates the blocks.
            Assert.Equal("", lines[7]);
            Assert.Equal("65E01022  FF 15 30 40 E0 65     call dword ptr [0x65E04030]     ; KERNEL32.dll!Sleep", lines[17]);
            Assert.Equal(0x101Bu, ((NativeProcedureInfo)writer.Targets[0]).Rva);
            Assert.Equal("Sleep", ((SymbolicReference)writer.Targets[1]).SymbolName);
            Assert.Equal(0x1015u, ((NativeProcedureInfo)writer.Targets[2]).Rva);

            var none = new RecordingWriter();
            DisassemblyDocumentBuilder.BuildDisassemblyDocument(null, none);
            Assert.Equal("", none.Text.ToString());
        }

        [Fact]
        public void SourceDocumentHasOneStatementALine()
        {
            var module = PeModule.Open(PeModuleTests.NativeSamplePath);
            var writer = new RecordingWriter();
            DisassemblyDocumentBuilder.BuildSourceDocument(module.GetProcedureAtRva(module.ResolveExportName("GetGreeting")), writer);

            // 1709187072 is 0x65E02000, the load base plus RVA 0x2000; the trailing empty string
            // comes from the final line break.
            Assert.Equal(new[] { "$eax = 1709187072", "return $eax", "" }, writer.Text.ToString().Split('\n').Select(l => l.TrimEnd()));
        }
    }
}
