/*
 * Builds one instance of each processor register and groups them into per-kind arrays that
 * Register.Get indexes by encoding number. Each register carries a name, a number, a kind and a
 * size. General-purpose registers come in four widths that share the numbers 0 to 15, while
 * segment, MMX, XMM, x87, control and debug registers each have one width. Get returns the
 * instances held here, so a register it yields can be compared by reference with a field such as
 * Registers.EBP. The arrays must stay below the individual fields, because static initializers run
 * in textual order.
 */
namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// The processor registers, one instance each, so that registers compare by reference.
    /// </summary>
    public static class Registers
    {
        /// <summary>
        /// Byte registers, numbered 0 to 15. Numbers 4 to 7 name the high bytes AH, CH, DH and BH,
        /// so Get(4, 8, GeneralPurpose) returns AH, and byteRegisters below keeps the same order.
        /// </summary>
        public static readonly Register AL = new Register("al", 0, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register CL = new Register("cl", 1, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register DL = new Register("dl", 2, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register BL = new Register("bl", 3, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register AH = new Register("ah", 4, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register CH = new Register("ch", 5, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register DH = new Register("dh", 6, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register BH = new Register("bh", 7, RegisterType.GeneralPurpose, OperandSize.Byte);
        /// <summary>
        /// R8B to R15B continue the numbering at 8. They sit at the same array positions as R8W,
        /// R8D and R8 in the wider groups, so one number picks the matching register at each width.
        /// </summary>
        public static readonly Register R8B = new Register("r8b", 8, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register R9B = new Register("r9b", 9, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register R10B = new Register("r10b", 10, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register R11B = new Register("r11b", 11, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register R12B = new Register("r12b", 12, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register R13B = new Register("r13b", 13, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register R14B = new Register("r14b", 14, RegisterType.GeneralPurpose, OperandSize.Byte);
        public static readonly Register R15B = new Register("r15b", 15, RegisterType.GeneralPurpose, OperandSize.Byte);

        /// <summary>
        /// Word registers, Word size. The numbering matches the other widths: AX, EAX and RAX are
        /// all 0, so a decoder can keep the number and vary only the bits argument of Get. For
        /// example, Get(0, 16, ...) gives AX and Get(0, 64, ...) gives RAX.
        /// </summary>
        public static readonly Register AX = new Register("ax", 0, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register CX = new Register("cx", 1, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register DX = new Register("dx", 2, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register BX = new Register("bx", 3, RegisterType.GeneralPurpose, OperandSize.Word);
        /// <summary>
        /// SP and BP are 4 and 5 at this width, the same numbers as AH and CH in the byte group.
        /// Which one a decoded number means depends only on the bits passed to Get.
        /// </summary>
        public static readonly Register SP = new Register("sp", 4, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register BP = new Register("bp", 5, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register SI = new Register("si", 6, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register DI = new Register("di", 7, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register R8W = new Register("r8w", 8, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register R9W = new Register("r9w", 9, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register R10W = new Register("r10w", 10, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register R11W = new Register("r11w", 11, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register R12W = new Register("r12w", 12, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register R13W = new Register("r13w", 13, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register R14W = new Register("r14w", 14, RegisterType.GeneralPurpose, OperandSize.Word);
        public static readonly Register R15W = new Register("r15w", 15, RegisterType.GeneralPurpose, OperandSize.Word);

        /// <summary>
        /// Dword registers. A memory operand with one of these as its base prints it through
        /// Register.ToString, so ESP appears by its name inside the brackets, as in dword ptr
        /// [esp+0x8].
        /// </summary>
        public static readonly Register EAX = new Register("eax", 0, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register ECX = new Register("ecx", 1, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register EDX = new Register("edx", 2, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register EBX = new Register("ebx", 3, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register ESP = new Register("esp", 4, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register EBP = new Register("ebp", 5, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register ESI = new Register("esi", 6, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register EDI = new Register("edi", 7, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register R8D = new Register("r8d", 8, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register R9D = new Register("r9d", 9, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register R10D = new Register("r10d", 10, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register R11D = new Register("r11d", 11, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register R12D = new Register("r12d", 12, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register R13D = new Register("r13d", 13, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register R14D = new Register("r14d", 14, RegisterType.GeneralPurpose, OperandSize.Dword);
        public static readonly Register R15D = new Register("r15d", 15, RegisterType.GeneralPurpose, OperandSize.Dword);

        /// <summary>
        /// Qword registers, Qword size. RSP and RBP keep the numbers 4 and 5 that ESP and EBP use.
        /// </summary>
        public static readonly Register RAX = new Register("rax", 0, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register RCX = new Register("rcx", 1, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register RDX = new Register("rdx", 2, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register RBX = new Register("rbx", 3, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register RSP = new Register("rsp", 4, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register RBP = new Register("rbp", 5, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register RSI = new Register("rsi", 6, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register RDI = new Register("rdi", 7, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register R8 = new Register("r8", 8, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register R9 = new Register("r9", 9, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register R10 = new Register("r10", 10, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register R11 = new Register("r11", 11, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register R12 = new Register("r12", 12, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register R13 = new Register("r13", 13, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register R14 = new Register("r14", 14, RegisterType.GeneralPurpose, OperandSize.Qword);
        public static readonly Register R15 = new Register("r15", 15, RegisterType.GeneralPurpose, OperandSize.Qword);

        /// <summary>
        /// Segment registers, numbered 0 to 5, Word size. MemoryOperand prints a non-null Segment
        /// as its name and a colon before the brackets, so FS with an absolute base of zero gives
        /// text such as dword ptr fs:[0x0].
        /// </summary>
        public static readonly Register ES = new Register("es", 0, RegisterType.Segment, OperandSize.Word);
        public static readonly Register CS = new Register("cs", 1, RegisterType.Segment, OperandSize.Word);
        public static readonly Register SS = new Register("ss", 2, RegisterType.Segment, OperandSize.Word);
        public static readonly Register DS = new Register("ds", 3, RegisterType.Segment, OperandSize.Word);
        public static readonly Register FS = new Register("fs", 4, RegisterType.Segment, OperandSize.Word);
        public static readonly Register GS = new Register("gs", 5, RegisterType.Segment, OperandSize.Word);

        /// <summary>
        /// MMX registers, eight of them at Qword size. Get for Mmx ignores the bits argument and
        /// accepts only ids 0 to 7.
        /// </summary>
        public static readonly Register MM0 = new Register("mm0", 0, RegisterType.Mmx, OperandSize.Qword);
        public static readonly Register MM1 = new Register("mm1", 1, RegisterType.Mmx, OperandSize.Qword);
        public static readonly Register MM2 = new Register("mm2", 2, RegisterType.Mmx, OperandSize.Qword);
        public static readonly Register MM3 = new Register("mm3", 3, RegisterType.Mmx, OperandSize.Qword);
        public static readonly Register MM4 = new Register("mm4", 4, RegisterType.Mmx, OperandSize.Qword);
        public static readonly Register MM5 = new Register("mm5", 5, RegisterType.Mmx, OperandSize.Qword);
        public static readonly Register MM6 = new Register("mm6", 6, RegisterType.Mmx, OperandSize.Qword);
        public static readonly Register MM7 = new Register("mm7", 7, RegisterType.Mmx, OperandSize.Qword);

        /// <summary>
        /// XMM registers, numbered 0 to 15, DQword size. XMM8 to XMM15 make simdRegisters sixteen
        /// entries long, so Get for Simd accepts ids up to 15.
        /// </summary>
        public static readonly Register XMM0 = new Register("xmm0", 0, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM1 = new Register("xmm1", 1, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM2 = new Register("xmm2", 2, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM3 = new Register("xmm3", 3, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM4 = new Register("xmm4", 4, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM5 = new Register("xmm5", 5, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM6 = new Register("xmm6", 6, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM7 = new Register("xmm7", 7, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM8 = new Register("xmm8", 8, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM9 = new Register("xmm9", 9, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM10 = new Register("xmm10", 10, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM11 = new Register("xmm11", 11, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM12 = new Register("xmm12", 12, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM13 = new Register("xmm13", 13, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM14 = new Register("xmm14", 14, RegisterType.Simd, OperandSize.DQword);
        public static readonly Register XMM15 = new Register("xmm15", 15, RegisterType.Simd, OperandSize.DQword);

        /// <summary>
        /// x87 stack registers, Float80 size. The number is the position on the register stack,
        /// with ST0 as 0, and the name is written without parentheses, as st0.
        /// </summary>
        public static readonly Register ST0 = new Register("st0", 0, RegisterType.Fpu, OperandSize.Float80);
        public static readonly Register ST1 = new Register("st1", 1, RegisterType.Fpu, OperandSize.Float80);
        public static readonly Register ST2 = new Register("st2", 2, RegisterType.Fpu, OperandSize.Float80);
        public static readonly Register ST3 = new Register("st3", 3, RegisterType.Fpu, OperandSize.Float80);
        public static readonly Register ST4 = new Register("st4", 4, RegisterType.Fpu, OperandSize.Float80);
        public static readonly Register ST5 = new Register("st5", 5, RegisterType.Fpu, OperandSize.Float80);
        public static readonly Register ST6 = new Register("st6", 6, RegisterType.Fpu, OperandSize.Float80);
        public static readonly Register ST7 = new Register("st7", 7, RegisterType.Fpu, OperandSize.Float80);

        /// <summary>
        /// Control registers, all given Dword size here. Get for Control returns null for id 8 or
        /// above, because the array holds eight.
        /// </summary>
        public static readonly Register CR0 = new Register("cr0", 0, RegisterType.Control, OperandSize.Dword);
        public static readonly Register CR1 = new Register("cr1", 1, RegisterType.Control, OperandSize.Dword);
        public static readonly Register CR2 = new Register("cr2", 2, RegisterType.Control, OperandSize.Dword);
        public static readonly Register CR3 = new Register("cr3", 3, RegisterType.Control, OperandSize.Dword);
        public static readonly Register CR4 = new Register("cr4", 4, RegisterType.Control, OperandSize.Dword);
        public static readonly Register CR5 = new Register("cr5", 5, RegisterType.Control, OperandSize.Dword);
        public static readonly Register CR6 = new Register("cr6", 6, RegisterType.Control, OperandSize.Dword);
        public static readonly Register CR7 = new Register("cr7", 7, RegisterType.Control, OperandSize.Dword);

        /// <summary>
        /// Debug registers, numbered 0 to 7 like the control registers and also Dword size.
        /// </summary>
        public static readonly Register DR0 = new Register("dr0", 0, RegisterType.Debug, OperandSize.Dword);
        public static readonly Register DR1 = new Register("dr1", 1, RegisterType.Debug, OperandSize.Dword);
        public static readonly Register DR2 = new Register("dr2", 2, RegisterType.Debug, OperandSize.Dword);
        public static readonly Register DR3 = new Register("dr3", 3, RegisterType.Debug, OperandSize.Dword);
        public static readonly Register DR4 = new Register("dr4", 4, RegisterType.Debug, OperandSize.Dword);
        public static readonly Register DR5 = new Register("dr5", 5, RegisterType.Debug, OperandSize.Dword);
        public static readonly Register DR6 = new Register("dr6", 6, RegisterType.Debug, OperandSize.Dword);
        public static readonly Register DR7 = new Register("dr7", 7, RegisterType.Debug, OperandSize.Dword);

        /// <summary>
        /// Lookup arrays for Register.Get, which indexes them directly by id after a bounds check,
        /// so each register's position must equal its Number. These initializers read the fields
        /// above. Moved above those fields, they would capture null entries, since static fields
        /// are set in textual order.
        /// </summary>
        internal static readonly Register[] byteRegisters = { AL, CL, DL, BL, AH, CH, DH, BH, R8B, R9B, R10B, R11B, R12B, R13B, R14B, R15B };
        /// <summary>
        /// Same order as byteRegisters but with SP, BP, SI and DI at 4 to 7. A new entry must keep
        /// its index equal to its Number.
        /// </summary>
        internal static readonly Register[] wordRegisters = { AX, CX, DX, BX, SP, BP, SI, DI, R8W, R9W, R10W, R11W, R12W, R13W, R14W, R15W };
        internal static readonly Register[] dwordRegisters = { EAX, ECX, EDX, EBX, ESP, EBP, ESI, EDI, R8D, R9D, R10D, R11D, R12D, R13D, R14D, R15D };
        internal static readonly Register[] qwordRegisters = { RAX, RCX, RDX, RBX, RSP, RBP, RSI, RDI, R8, R9, R10, R11, R12, R13, R14, R15 };
        /// <summary>
        /// Six entries, so Get returns null for any segment id outside 0 to 5, and callers must
        /// handle that null.
        /// </summary>
        internal static readonly Register[] segmentRegisters = { ES, CS, SS, DS, FS, GS };
        internal static readonly Register[] mmxRegisters = { MM0, MM1, MM2, MM3, MM4, MM5, MM6, MM7 };
        /// <summary>
        /// Sixteen entries, against eight in mmxRegisters, so the same id can be valid for one kind
        /// and not the other: Get(9, 0, Simd) gives XMM9 while Get(9, 0, Mmx) gives null.
        /// </summary>
        internal static readonly Register[] simdRegisters = { XMM0, XMM1, XMM2, XMM3, XMM4, XMM5, XMM6, XMM7, XMM8, XMM9, XMM10, XMM11, XMM12, XMM13, XMM14, XMM15 };
        /// <summary>
        /// Position i holds STi, so Get(i, 0, Fpu) maps an x87 register number straight to its
        /// instance.
        /// </summary>
        internal static readonly Register[] fpuRegisters = { ST0, ST1, ST2, ST3, ST4, ST5, ST6, ST7 };
        internal static readonly Register[] controlRegisters = { CR0, CR1, CR2, CR3, CR4, CR5, CR6, CR7 };
        /// <summary>
        /// Eight entries, matching DR0 to DR7 above by both position and number.
        /// </summary>
        internal static readonly Register[] debugRegisters = { DR0, DR1, DR2, DR3, DR4, DR5, DR6, DR7 };
    }
}
