/*
 * Packs an IA-32 operand description into bit fields of one integer: bits 0-3 hold a data size or
 * size class, bits 4-7 the encoding, bits 8-11 a register or semantic kind, bits 12-15 a fixed
 * register number, and bits 16-17 sizes the low four bits cannot express. Each field is read by
 * masking with its Mask member, and the names near the end build one value from several fields,
 * such as Ev = E | v.
 */
namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Describes the type of fixed or relative operands to IA-32 instructions.
    /// </summary>
    public enum OperandType
    {
        /// <summary>
        /// Data size field, with values 1 to 15 under DataTypeMask (0xF); 0 means the field is
        /// unset, as in the bare addressing letters below.
        /// </summary>
        Byte = 1,
        Word = 2,
        Dword = 3,
        DDword = 4,
        Qword = 5,
        DQWord = 6,
        PackedSingle = 7,
        PseudoDescriptor = 8,
        ScalarPackedSingle = 9,
        DoubleFloatingPoint = 10,
        OperandByteOrWord = 11,
        OperandWordOrDword = 12,
        OperandDwordOrFword = 13,
        AddressWordOrDword = 14,
        OperandWordDwordQword = 15,
        DataTypeMask = 0xf,

        /// <summary>
        /// Sizes that the four data type bits have no room for sit above the fixed register number:
        /// an 80-bit floating point value, and the x87 state that fsave and frstor move (94 or 108
        /// bytes).
        /// </summary>
        TenBytes = 1 << 16,
        FpuState = 2 << 16,
        ExtendedDataTypeMask = 3 << 16,

        /// <summary>
        /// Encoding field, with values 1 to 7 shifted left by 4; EncodingMask (0xF0) isolates it,
        /// so ModRM reads back as 0x20.
        /// </summary>
        OpCodeReg = 1 << 4,
        ModRM = 2 << 4,
        Reg = 3 << 4,
        Immediate = 4 << 4,
        FixedRegister = 5 << 4,
        ImplicitPointerSI = 6 << 4,
        ImplicitPointerDI = 7 << 4,
        EncodingMask = 0xf << 4,

        /// <summary>
        /// A shift count for the bits 8-11 field, stored as a member so the values below can use
        /// it; it is not a field value.
        /// </summary>
        RegisterTypeShift = 8,
        /// <summary>
        /// Register or semantic kind field; SemanticMask (0xF00) isolates it, and a general-purpose
        /// register is 1 &lt;&lt; 8 = 0x100.
        /// </summary>
        GeneralPurposeRegister = 1 << RegisterTypeShift,
        SegmentRegister = 2 << RegisterTypeShift,
        Mmx = 3 << RegisterTypeShift,
        Xmm = 4 << RegisterTypeShift,
        ControlRegister = 5 << RegisterTypeShift,
        DebugRegister = 6 << RegisterTypeShift,
        FpuRegister = 7 << RegisterTypeShift,
        Data = 7 << RegisterTypeShift,
        Address = 8 << RegisterTypeShift,
        GprOrAddress = 9 << RegisterTypeShift,
        JumpRelativeOffset = 10 << RegisterTypeShift,
        JumpAbsoluteOffset = 11 << RegisterTypeShift,
        MmxOrAddress = 12 << RegisterTypeShift,
        XmmOrAddress = 13 << RegisterTypeShift,
        FpuOrAddress = 14 << RegisterTypeShift,
        SemanticMask = 0xf << RegisterTypeShift,

        /// <summary>
        /// Fixed registers OR in FixedRegister (0x50) and a number in bits 12-15: DS is 0x200 |
        /// 0x50 | 2 | 0x3000 = 0x3252, and (DS &amp; FixedRegisterMask) &gt;&gt; FixedRegisterShift
        /// gives 3.
        /// </summary>
        AX = GeneralPurposeRegister | FixedRegister | Word,
        AL = GeneralPurposeRegister | FixedRegister | Byte,
        rAX = GeneralPurposeRegister | FixedRegister | OperandWordDwordQword,
        eAX = GeneralPurposeRegister | FixedRegister | OperandWordOrDword,
        CX = GeneralPurposeRegister | FixedRegister | (1 << FixedRegisterShift),
        CL = GeneralPurposeRegister | FixedRegister | Byte | (1 << FixedRegisterShift),
        DX = GeneralPurposeRegister | FixedRegister | Word | (2 << FixedRegisterShift),
        ST0 = FpuRegister | FixedRegister | Word,
        ES = SegmentRegister | FixedRegister | Word,
        CS = SegmentRegister | FixedRegister | Word | (1 << FixedRegisterShift),
        SS = SegmentRegister | FixedRegister | Word | (2 << FixedRegisterShift),
        DS = SegmentRegister | FixedRegister | Word | (3 << FixedRegisterShift),
        FS = SegmentRegister | FixedRegister | Word | (4 << FixedRegisterShift),
        GS = SegmentRegister | FixedRegister | Word | (5 << FixedRegisterShift),
        FixedRegisterMask = 15 << FixedRegisterShift,
        FixedRegisterShift = 12,

        /// <summary>
        /// Addressing letters set only the kind and encoding fields, leaving the data bits 0 for a
        /// size letter; M is 0x800 | 0x20 = 0x820.
        /// </summary>
        A = Address | Immediate,
        C = ControlRegister | Reg,
        D = DebugRegister | Reg,
        E = GprOrAddress | ModRM,
        G = GeneralPurposeRegister | Reg,
        I = Data | Immediate,
        J = JumpRelativeOffset | Immediate,
        M = Address | ModRM,
        N = Mmx | ModRM,
        O = Address | Immediate,
        P = Mmx | Reg,
        Q = MmxOrAddress | ModRM,
        R = GeneralPurposeRegister | ModRM,
        S = SegmentRegister | Reg,
        U = Xmm | ModRM,
        V = Xmm | Reg,
        W = XmmOrAddress | ModRM,
        X = ImplicitPointerSI,
        Y = ImplicitPointerDI,

        /// <summary>
        /// Size letters set only bits 0-3, except pi, which also carries the Mmx kind 0x300.
        /// </summary>
        a = DDword,
        b = Byte,
        c = OperandByteOrWord,
        d = Dword,
        dq = DQWord,
        p = OperandDwordOrFword,
        pd = DoubleFloatingPoint,
        pq = Qword,
        pi = Mmx | Qword,
        ps = PackedSingle,
        q = Qword,
        s = PseudoDescriptor,
        ss = ScalarPackedSingle,
        si = 3,
        v = OperandWordDwordQword,
        w = Word,
        z = OperandWordOrDword,
        x = OperandWordOrDword,

        /// <summary>
        /// Each pair ORs an addressing letter with a size letter: Ev is 0x900 | 0x20 | 0xF = 0x92F,
        /// which masks back to GprOrAddress, ModRM and size class 15.
        /// </summary>
        Eb = E | b,
        Gb = G | b,
        Ev = E | v,
        Gv = G | v,
        Iz = I | z,
        Ib = I | b,
        Iq = I | q,
        Ma = M | a,
        Ew = E | w,
        Gw = G | w,
        Yb = Y | b,
        Yz = Y | z,
        Jb = J | b,
        Sw = S | w,
        Ap = A | p,
        Ob = O | b,
        Ov = O | v,
        Xv = X | v,
        Yv = Y | v,
        Xb = X | b,
        Iv = I | v,
        Iw = I | w,
        Gz = G | z,
        Mp = M | p,
        Jz = J | z,
        Ep = E | p,
        Vps = V | ps,
        Wps = W | ps,
        Vq = V | q,
        Mq = M | q,
        Wq = W | q,
        Rd = R | d,
        Cd = C | d,
        Dd = D | d,
        Mps = M | ps,
        Qq = Q | q,
        Vss = V | ss,
        Wss = W | ss,
        Gd = G | d,
        Ups = U | ps,
        Vpd = V | pd,
        Wpd = W | pd,
        Wpq = W | pq,
        Xz = X | z,
        Rv = R | v,
        Mv = M | v,
        Pq = P | q,
        Qd = Q | d,
        Vdq = V | dq,
        Wdq = W | dq,
        Pd = P | d,
        Ed = E | d,
        Ms = M | s,
        Mw = M | w,
        Mb = M | b,
        Ex = E | x,
        Md = M | d,
        Nq = N | q,
        Udq = U | dq,

        /// <summary>
        /// The register operand of a RegCode opcode, numbered by the opcode's low three bits: a byte
        /// register (B0+r) or a full-size one (50+r, B8+r, 90+r).
        /// </summary>
        RegisterRangeRB = GeneralPurposeRegister | OpCodeReg | Byte,
        /// <summary>
        /// Matches RegisterRangeRB except for size class 15 in place of Byte: 0x100 | 0x10 | 0xF =
        /// 0x11F.
        /// </summary>
        RegisterRangeRZ = GeneralPurposeRegister | OpCodeReg | OperandWordDwordQword,

        /// <summary>
        /// x87 operands: the stack top, a stack register chosen by ModRM, and memory holding a
        /// 32-bit or 80-bit real, a 32-bit or 64-bit integer or the x87 state.
        /// </summary>
        ST = FpuRegister | FixedRegister | Word,
        /// <summary>
        /// STI differs from ST only in its encoding, ModRM (0x20) rather than FixedRegister (0x50),
        /// giving 0x722 against 0x752.
        /// </summary>
        STI = FpuRegister | ModRM | Word,
        MF32 = M | d,
        /// <summary>
        /// MF80 is 0x820 | 0x10000 = 0x10820; its data bits are 0, and its size sits under
        /// ExtendedDataTypeMask.
        /// </summary>
        MF80 = M | TenBytes,
        MI32 = M | d,
        MI64 = M | q,
        M94 = M | FpuState
    }
}
