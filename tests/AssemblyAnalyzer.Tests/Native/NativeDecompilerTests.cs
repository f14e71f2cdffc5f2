using System;
using System.IO;
using System.Linq;
using AssemblyAnalyzer.Tests.Mirror;
using Melravik.Mirror.PeFormat;
using Melravik.PeInspector.Native;
using Xunit;

namespace AssemblyAnalyzer.Tests.Native
{
    /// <summary>
    /// Decompiles x86 code written here, placed over the Add export (RVA 0x1000, address
    /// 0x65E01000) of the native sample DLL and disassembled through Mirror.
    /// </summary>
    public class NativeDecompilerTests
    {
        private static string[] Decompile(params byte[] code)
        {
            var image = File.ReadAllBytes(PeModuleTests.NativeSamplePath);
            Array.Copy(code, 0, image, 0x400, code.Length);
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, image);
            try
            {
                var procedure = PeModule.Open(path).GetProcedureAtRva(0x1000);
                return NativeDecompiler.Decompile(procedure).Statements.Select(s => s.ToString()).ToArray();
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ArithmeticBecomesOneAssignmentBeforeTheReturn()
        {
            var statements = Decompile(
                0x83, 0xEC, 0x10,       // sub esp, 0x10
                0x8B, 0x44, 0x24, 0x04, // mov eax, [esp+4]
                0x03, 0x44, 0x24, 0x08, // add eax, [esp+8]
                0x31, 0xD8,             // xor eax, ebx
                0xC3);                  // ret

            // Statements 1 to 6 assign the six flags that add and xor set.
            Assert.Equal("stackalloc(16)", statements[0]);
            Assert.Equal(new[] { "$eax = ((*((espParam + 4)) + *((espParam + 8))) ^ ebxParam)", "return $eax" }, statements.Skip(7));
        }

        [Fact]
        public void LeaAssignsTheAddressItself()
        {
            Assert.Equal(new[] { "$eax = (espParam + 4)", "$ecx = ((espParam + 4) + ((espParam + 4) * 4))", "return $eax" }, Decompile(
                0x8D, 0x44, 0x24, 0x04, // lea eax, [esp+4]
                0x8D, 0x0C, 0x80,       // lea ecx, [eax+eax*4]
                0xC3));                 // ret
        }

        [Fact]
        public void CompareAndBranchTestsFlagsAssignedBeforeTheRegisters()
        {
            var statements = Decompile(
                0x8B, 0x44, 0x24, 0x04, // 65E01000 mov eax, [esp+4]
                0x83, 0xC0, 0x01,       // 65E01004 add eax, 1
                0x83, 0xF8, 0x05,       // 65E01007 cmp eax, 5
                0x7C, 0xF8,             // 65E0100A jl 65E01004
                0xC3);                  // 65E0100C ret

            Assert.Equal("$eax = *((espParam + 4))", statements[0]);
            Assert.Equal("$Overflow = (((($eax + 1) - 5) < -2147483648) | ((($eax + 1) - 5) > 2147483647))", statements[2]);
            Assert.Equal("$Sign = ((($eax + 1) - 5) < 0)", statements[5]);
            Assert.Equal(new[] { "$eax = ($eax + 1)", "if (($Sign != $Overflow)) { goto 65E01004 }" }, statements.Skip(7).Take(2));
        }

        [Fact]
        public void CallAssignsPendingRegistersFirstAndLeavesItsResultInEax()
        {
            Assert.Equal(new[] { "$ecx = 1", "call 1709183024", "return $eax" }, Decompile(
                0xB9, 0x01, 0x00, 0x00, 0x00, // mov ecx, 1
                0xE8, 0x26, 0x00, 0x00, 0x00, // call 65E01030 (GetGreeting)
                0xC3));                       // ret
        }

        [Fact]
        public void FlagsFollowTheInstructionsThatSetThem()
        {
            var statements = Decompile(
                0x39, 0xD1,       // cmp ecx, edx
                0x0F, 0x42, 0xC1, // cmovb eax, ecx
                0x31, 0xD2,       // xor edx, edx: ZF set
                0x74, 0x00,       // je 65E01009
                0xC3);            // ret

            Assert.Equal("$Zero = True", statements[3]);
            Assert.Equal("$eax = ((((ecxParam - edxParam) < 0) | ((ecxParam - edxParam) > 4294967295))) ? (ecxParam) : (eaxParam)", statements[6]);
            Assert.Equal("if ($Zero) { goto 65E01009 }", statements[8]);
        }

        [Fact]
        public void UnknownInstructionIsKeptAndAFailureNamesTheInstruction()
        {
            var statements = Decompile(
                0x0F, 0xA2, // cpuid
                0x40,       // inc eax
                0xC3);      // ret
            Assert.Equal(new[] { "cpuid", "inc eaxParam" }, statements.Take(2));

            var error = Assert.Throws<DecompilationException>(() => Decompile(0x58, 0xC3)); // pop eax with nothing pushed
            Assert.Equal("Cannot decompile pop at 0x65E01000", error.Message);
            Assert.IsType<InvalidOperationException>(error.InnerException);
        }
    }
}
