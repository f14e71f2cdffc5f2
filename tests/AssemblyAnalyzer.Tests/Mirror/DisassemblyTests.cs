/*
 * Disassembles byte sequences at a given base address with the 32-bit and 64-bit disassemblers and
 * compares the printed instructions, operand details and basic-block boundaries. The last test
 * runs the same disassembly on an exported procedure of a native sample module and follows an
 * import call back to its symbol name.
 */
using System.IO;
using System.Linq;
using Melravik.Mirror.Ia32;
using Melravik.Mirror.PeFormat;
using Xunit;

namespace AssemblyAnalyzer.Tests.Mirror
{
    public class DisassemblyTests
    {
        [Fact]
        public void X86BytesDisassembleIntoInstructionsAndBlocks()
        {
            var code = new byte[]
            {
                0x55,                                     // 401000 push ebp
                0x89, 0xE5,                               // 401001 mov ebp, esp
                0x8B, 0x45, 0x08,                         // 401003 mov eax, [ebp+8]
                0x85, 0xC0,                               // 401006 test eax, eax
                0x74, 0x06,                               // 401008 je 401010
                0x35, 0xFF, 0x00, 0x00, 0x00,             // 40100A xor eax, 0xFF
                0x40,                                     // 40100F inc eax
                0x8D, 0x04, 0x85, 0x00, 0x20, 0x40, 0x00, // 401010 lea eax, [402000+eax*4]
                0x5D,                                     // 401017 pop ebp
                0xC3                                      // 401018 ret
            };

            // The base address is the address given to the first byte, and every later address
            // counts on from it.
            var disassembly = IaDisassembler.Disassembler32.Disassemble(new MemoryStream(code), 0x401000);

            // The je ends the first block, and its target 0x401010 starts the third. The lengths
            // come from the address gaps: 0x40100A - 0x401000 = 10, 0x401010 - 0x40100A = 6, and
            // 0x401019 - 0x401010 = 9, which together cover all 25 bytes.
            Assert.Equal(new long[] { 0x401000, 0x40100A, 0x401010 }, disassembly.Blocks.Select(b => b.BaseAddress));
            Assert.Equal(new[] { 10, 6, 9 }, disassembly.Blocks.Select(b => b.Length));
            // Memory operands are printed with their size, immediates and displacements in
            // 0x-prefixed hex, and jump targets as bare hex addresses.
            Assert.Equal(new[]
            {
                "push ebp", "mov ebp, esp", "mov eax, dword ptr [ebp+0x8]", "test eax, eax", "je 401010",
                "xor eax, 0xFF", "inc eax", "lea eax, dword ptr [0x402000+eax*4]", "pop ebp", "ret"
            }, disassembly.Instructions.Select(i => i.ToString()));
            // The third instruction's second operand is a memory reference with EBP as its base
            // and a displacement of 8.
            var load = (IndirectOperand)disassembly.Instructions.ElementAt(2).Operands[1];
            Assert.Same(Registers.EBP, load.BaseOperand);
            Assert.Equal(8, load.Displacement);
            // The first block ends in a conditional jump, so it records the jump target. The
            // second block ends without a branch and falls through into the third.
            Assert.Equal(0x401010, disassembly.Blocks[0].FinalJumpAddress);
            Assert.True(disassembly.Blocks[1].HasFallthrough);
        }

        [Fact]
        public void X64BytesUseRexPrefixesAndRipRelativeAddresses()
        {
            var code = new byte[]
            {
                0x48, 0x8B, 0x05, 0x10, 0x00, 0x00, 0x00, // mov rax, [rip+0x10]
                0x41, 0x54,                               // push r12
                0x48, 0x83, 0xEC, 0x28,                   // sub rsp, 0x28
                0x48, 0x63, 0x04, 0x8A,                   // movsxd rax, [rdx+rcx*4]
                0xC3                                      // ret
            };

            var disassembly = IaDisassembler.Disassembler64.Disassemble(new MemoryStream(code), 0x140001000);

            // RIP-relative addresses are resolved from the end of the instruction: 0x140001000 + 7
            // bytes + 0x10 = 0x140001017.
            Assert.Equal(new[] { "mov rax, qword ptr [0x140001017]", "push r12", "sub rsp, 0x28", "movsxd rax, dword ptr [rdx+rcx*4]", "ret" },
                disassembly.Instructions.Select(i => i.ToString()));
        }

        [Fact]
        public void PrefixBytesCountOnlyBeforeTheOpcode()
        {
            // Each second byte also has a prefix meaning, but after the 0F escape it must be read
            // as the opcode, not as a prefix.
            var code32 = new byte[] { 0x0F, 0x2E, 0xC8, 0xC3 }; // ucomiss xmm1, xmm0 (2E is also CS); ret
            var code64 = new byte[] { 0x0F, 0x4D, 0xC1, 0xC3 }; // cmovge eax, ecx (4D is also REX.WRB); ret

            Assert.Equal(new[] { "ucomiss xmm1, xmm0", "ret" },
                IaDisassembler.Disassembler32.Disassemble(new MemoryStream(code32), 0x401000).Instructions.Select(i => i.ToString()));
            Assert.Equal(new[] { "cmovge eax, ecx", "ret" },
                IaDisassembler.Disassembler64.Disassemble(new MemoryStream(code64), 0x140001000).Instructions.Select(i => i.ToString()));
        }

        [Fact]
        public void PackedDoubleMemoryOperandsReadAQword()
        {
            // cvtps2pd reads two 32-bit singles, 64 bits in all, so the memory operand is printed
            // as qword.
            var code = new byte[] { 0x0F, 0x5A, 0x00, 0xC3 }; // cvtps2pd xmm0, [eax]; ret

            Assert.Equal(new[] { "cvtps2pd xmm0, qword ptr [eax]", "ret" },
                IaDisassembler.Disassembler32.Disassemble(new MemoryStream(code), 0x401000).Instructions.Select(i => i.ToString()));
        }

        [Fact]
        public void ExportedProcedureOfNativeModuleDisassembles()
        {
            // The native sample's path comes from PeModuleTests.
            var module = PeModule.Open(PeModuleTests.NativeSamplePath);
            var add = module.GetProcedureAtRva(module.ResolveExportName("Add"));

            Assert.Equal("Add", add.PrincipalName);
            Assert.Equal(0x65E01000, add.BaseAddress);
            var disassembly = add.Disassemble();
            Assert.Equal(new long[] { 0x65E01000, 0x65E01011, 0x65E01015, 0x65E0101B }, disassembly.Blocks.Select(b => b.BaseAddress));
            var call = disassembly.Instructions.Single(i => i.OpCode.Mnemonic == Mnemonic.call);
            // The call goes through a memory operand whose base is an absolute immediate address.
            // AbsoluteToRva subtracts the image base so that the import lookup can name the slot.
            var slot = (ImmediateOperand)((IndirectOperand)call.Operands[0]).BaseOperand;
            Assert.Equal("Sleep", module.LookupSymbolicReference(module.AbsoluteToRva(slot.Value)).SymbolName);
            // The procedure ends with a jump back to the start of the third block.
            Assert.Equal("jmp 65E01015", disassembly.Instructions.Last().ToString());

            // An unknown export name yields no procedure.
            Assert.Null(module.GetProcedureAtRva(module.ResolveExportName("Missing")));
            // The entry point resolves to a procedure that has no decorated name.
            Assert.Null(module.GetProcedureAtRva(module.OptionalHeader.AddressOfEntryPoint).DecoratedName);
        }
    }
}
