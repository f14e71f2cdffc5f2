/*
 * Decodes x86 opcode values by table lookup, using three tables. A dictionary maps prefix bytes to
 * Prefixes flags. A flat array of OpCode entries covers one- and two-byte opcodes. A list of
 * ExtendedOpCodeGroup objects covers opcodes whose meaning also depends on a ModRM value and on
 * prefixes. The protected constructor fills each table once through a virtual Define method, so a
 * subclass can extend or replace any of them. IsPrefix guards GetPrefixCode, whose dictionary
 * indexer throws on an unknown byte, and IsExtendedOpCode tells whether the group tables have a
 * key for a value. Opcode lookups scan their table front to back and return the first match, and a
 * miss returns an OpCode with Mnemonic.Unknown instead of throwing.
 */
using System.Collections.Generic;
namespace Melravik.Mirror.Ia32
{
    // Q: Why is the std::map::index method missing in the implementation (see lookup.cpp line 480 in the
    // original DiStorm64 sources)?
    // A: It appears that it is needlessly used to fetch the prefix by its value for use as an integer
    // value, but the map is of integers, so no copy is necessary, nor is any work done.  The same map is
    // iterated in the ::identifyPrefixes method, where the 'first' and 'second' properties are read,
    // instead of 'value.first' and 'value.second', which would normally apply in C++ for iterating a map.
    public class IaOpCodeLookup
    {
        /// <summary>
        /// Prefix byte values that DefinePrefixes uses as dictionary keys. They are static readonly
        /// rather than const and are set in the static constructor, so they exist only at run time
        /// and cannot appear in switch case labels or attribute arguments.
        /// </summary>
        public static readonly int Lock;
        public static readonly int Repne;
        public static readonly int Repe;
        /// <summary>
        /// Six segment override bytes follow. The CS and DS values are reused further down by the
        /// two branch hint constants, so those two bytes each carry two meanings in the prefix
        /// table.
        /// </summary>
        public static readonly int CsSegmentOverride;
        public static readonly int SsSegmentOverride;
        public static readonly int DsSegmentOverride;
        public static readonly int EsSegmentOverride;
        public static readonly int FsSegmentOverride;
        public static readonly int GsSegmentOverride;
        /// <summary>
        /// Same value as CsSegmentOverride, so n == BranchNotTaken and n == CsSegmentOverride are
        /// true for exactly the same n, and no comparison against these constants can tell the two
        /// apart.
        /// </summary>
        public static readonly int BranchNotTaken;
        /// <summary>
        /// Same value as DsSegmentOverride, with the same consequence: a test against either
        /// constant matches the same byte 0x3e.
        /// </summary>
        public static readonly int BranchTaken;
        /// <summary>
        /// Prefixes.OperandSizeOverride, the flag this byte maps to, is also the prefix argument
        /// that group9 and the group12_1 to group14_1 entries use to tell otherwise identical
        /// entries apart.
        /// </summary>
        public static readonly int OperandSizeOverride;
        public static readonly int AddressSizeOverride;
        /// <summary>
        /// The only constant initialised inline and the only one typed byte. Every two-byte simple
        /// entry, and the group keys 0x0f00, 0x0f01, 0x0f71 to 0x0f73, 0x0fba and 0x0fc7, carries
        /// this value as its high byte; for example 0x0f05 == (0x0f &lt;&lt; 8) | 0x05.
        /// </summary>
        public static readonly byte EscapeCode = 0x0f;
        /// <summary>
        /// The runtime runs a static constructor before the first instance is created or any static
        /// member is read. That guarantees these values are set before the instance constructor
        /// calls DefinePrefixes, which uses them as dictionary keys; if one were still zero, its
        /// entry would land on key 0.
        /// </summary>
        static IaOpCodeLookup()
        {
            Lock = 0xf0;
            Repne = 0xf2;
            Repe = 0xf3;
            CsSegmentOverride = 0x2e;
            SsSegmentOverride = 0x36;
            DsSegmentOverride = 0x3e;
            EsSegmentOverride = 0x26;
            FsSegmentOverride = 0x64;
            GsSegmentOverride = 0x65;
            // Repeats 0x2e, so when DefinePrefixes writes this key it reaches the same dictionary
            // slot it already wrote for CsSegmentOverride.
            BranchNotTaken = 0x2e;
            // Repeats 0x3e, the DsSegmentOverride byte, in the same way.
            BranchTaken = 0x3e;
            OperandSizeOverride = 0x66;
            AddressSizeOverride = 0x67;
        }
        /// <summary>
        /// Flat table for GetMatchingOpCode. Array order is search order, so an entry with the same
        /// value and length as an earlier one, or a Normal entry that an earlier RegCode entry
        /// already covers, is never returned.
        /// </summary>
        private OpCode[] _simpleOpCodes;
        /// <summary>
        /// Groups in the order DefineExtendedOpCodeGroups added them. IsExtendedOpCode and
        /// GetExtendedOpCode both walk this sequence front to back, and GetExtendedOpCode returns
        /// from the first group that matches.
        /// </summary>
        private IEnumerable<ExtendedOpCodeGroup> _extendedGroups;
        /// <summary>
        /// Maps a prefix byte to its Prefixes flags. Keys are plain ints, so two constants with one
        /// value share a single entry, and a flag added to that entry with |= joins the flags
        /// already there.
        /// </summary>
        private Dictionary<int, Prefixes> _prefixTable;
        /// <summary>
        /// Builds the prefix table, then the simple opcodes, then the groups. Each Define method is
        /// virtual and is called from this constructor, so an override runs before a derived
        /// class's own constructor body. Such an override must not depend on fields that the
        /// derived constructor sets.
        /// </summary>
        protected IaOpCodeLookup()
        {
            // Each table is filled in a local and only then stored in its field, so the field
            // stays unset until its Define method returns. An override that reads _prefixTable,
            // for example, still sees null at that point.
            var prefixTable = new Dictionary<int, Prefixes>();
            DefinePrefixes(prefixTable);
            _prefixTable = prefixTable;

            var simpleOpCodes = new List<OpCode>();
            DefineSimpleOpCodes(simpleOpCodes);
            // ToArray copies the list into a fixed array. Anything added to the list after this
            // line, even by an override that kept a reference to it, does not reach
            // GetMatchingOpCode.
            _simpleOpCodes = simpleOpCodes.ToArray();

            var groups = new List<ExtendedOpCodeGroup>();
            DefineExtendedOpCodeGroups(groups);
            // The list itself is stored behind IEnumerable without a copy, and its order of groups
            // is the match order for both group lookups.
            _extendedGroups = groups;
        }

        /// <summary>
        /// Returns the first simple entry whose Length equals size and whose Value equals value,
        /// or, for a RegCode entry, equals value with its low three bits cleared. size must agree
        /// with how value was packed: 0x85 with size 1 finds test Ev, Gv, while 0x0f85 needs size 2
        /// to find jne Jz. A value with the right bits but the wrong size gets the unknown result.
        /// </summary>
        public OpCode GetMatchingOpCode(int value, int size)
        {
            // Clears the low three bits, so eight consecutive values share one key. 0x53 gives
            // 0x50 and matches push, and 0xbb gives 0xb8 and matches mov with an Iv immediate. The
            // key is compared only against RegCode entries, so 0x86 (key 0x80) still needs its own
            // exact entry. The RegCode entries all have length 1, so a two-byte value matches only
            // by exact value.
            var keyMask = value & ~7;

            // Oh gawd... The exact same thing is happening in the original C++ code.  The loop is already
            // n**2, but they don't stop looking after finding an exact match... (WTF?)  Anyways, now that
            // there is an exact match, why don't they just return it immediately?  If it's a size mismatch...
            // this was not even caught as an error in the method, but rather in the calling function...
            foreach (var opCode in _simpleOpCodes)
	            if (opCode.Length == size && (opCode.Value == value || (opCode.Form == OpCodeForm.RegCode && opCode.Value == keyMask)))
	                return opCode;

            // The miss result keeps the requested value, has length 0 and Normal form, and carries
            // Mnemonic.Unknown. Callers can therefore detect a miss through the mnemonic or the
            // zero length instead of catching an exception. A new object is built on every miss.
            var unknown = new OpCode(value, 0, OpCodeForm.Normal, Mnemonic.Unknown);
            return unknown;
        }
        /// <summary>
        /// Base table of one- and two-byte opcodes. An override can call this method and then
        /// append entries, or skip it and supply a table of its own. Appended entries sit after
        /// these ones, so they cannot shadow an existing value of the same length.
        /// </summary>
        protected virtual void DefineSimpleOpCodes(List<OpCode> opCodes)
        {
            // Each entry gives the opcode value, the length that GetMatchingOpCode compares with
            // size, a form, a mnemonic and zero or more operand types. RegCode entries (0x50,
            // 0x58, 0x90, 0xb0, 0xb8) each stand for eight values through the masked key. That is
            // why 0x51 to 0x57 and the other values they cover have no entries of their own.
            // Entries with length 2 hold the escape byte in their high byte.
            opCodes.AddRange(new OpCode[] {

                // ADD
				new OpCode(0x00, 1, OpCodeForm.ModRM, Mnemonic.add, OperandType.Eb, OperandType.Gb),
				new OpCode(0x01, 1, OpCodeForm.ModRM, Mnemonic.add, OperandType.Ev, OperandType.Gv),
				new OpCode(0x02, 1, OpCodeForm.ModRM, Mnemonic.add, OperandType.Gb, OperandType.Eb),
				new OpCode(0x03, 1, OpCodeForm.ModRM, Mnemonic.add, OperandType.Gv, OperandType.Ev),
				new OpCode(0x04, 1, OpCodeForm.Normal, Mnemonic.add, OperandType.AL, OperandType.Ib),
				new OpCode(0x05, 1, OpCodeForm.Normal, Mnemonic.add, OperandType.rAX, OperandType.Iz),

				// OR
				new OpCode(0x08, 1, OpCodeForm.ModRM, Mnemonic.or, OperandType.Eb, OperandType.Gb),
				new OpCode(0x09, 1, OpCodeForm.ModRM, Mnemonic.or, OperandType.Ev, OperandType.Gv),
				new OpCode(0x0a, 1, OpCodeForm.ModRM, Mnemonic.or, OperandType.Gb, OperandType.Eb),
				new OpCode(0x0b, 1, OpCodeForm.ModRM, Mnemonic.or, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0c, 1, OpCodeForm.Normal, Mnemonic.or, OperandType.AL, OperandType.Ib),
				new OpCode(0x0d, 1, OpCodeForm.Normal, Mnemonic.or, OperandType.rAX, OperandType.Iz),

				// ADC
				new OpCode(0x10, 1, OpCodeForm.ModRM, Mnemonic.adc, OperandType.Eb, OperandType.Gb),
				new OpCode(0x11, 1, OpCodeForm.ModRM, Mnemonic.adc, OperandType.Ev, OperandType.Gv),
				new OpCode(0x12, 1, OpCodeForm.ModRM, Mnemonic.adc, OperandType.Gb, OperandType.Eb),
				new OpCode(0x13, 1, OpCodeForm.ModRM, Mnemonic.adc, OperandType.Gv, OperandType.Ev),
				new OpCode(0x14, 1, OpCodeForm.Normal, Mnemonic.adc, OperandType.AL, OperandType.Ib),
				new OpCode(0x15, 1, OpCodeForm.Normal, Mnemonic.adc, OperandType.rAX, OperandType.Iz),

				// SBB
				new OpCode(0x18, 1, OpCodeForm.ModRM, Mnemonic.sbb, OperandType.Eb, OperandType.Gb),
				new OpCode(0x19, 1, OpCodeForm.ModRM, Mnemonic.sbb, OperandType.Ev, OperandType.Gv),
				new OpCode(0x1a, 1, OpCodeForm.ModRM, Mnemonic.sbb, OperandType.Gb, OperandType.Eb),
				new OpCode(0x1b, 1, OpCodeForm.ModRM, Mnemonic.sbb, OperandType.Gv, OperandType.Ev),
				new OpCode(0x1c, 1, OpCodeForm.Normal, Mnemonic.sbb, OperandType.AL, OperandType.Ib),
				new OpCode(0x1d, 1, OpCodeForm.Normal, Mnemonic.sbb, OperandType.rAX, OperandType.Iz),

				// AND
				new OpCode(0x20, 1, OpCodeForm.ModRM, Mnemonic.and, OperandType.Eb, OperandType.Gb),
				new OpCode(0x21, 1, OpCodeForm.ModRM, Mnemonic.and, OperandType.Ev, OperandType.Gv),
				new OpCode(0x22, 1, OpCodeForm.ModRM, Mnemonic.and, OperandType.Gb, OperandType.Eb),
				new OpCode(0x23, 1, OpCodeForm.ModRM, Mnemonic.and, OperandType.Gv, OperandType.Ev),
				new OpCode(0x24, 1, OpCodeForm.Normal, Mnemonic.and, OperandType.AL, OperandType.Ib),
				new OpCode(0x25, 1, OpCodeForm.Normal, Mnemonic.and, OperandType.rAX, OperandType.Iz),

				// SUB
				new OpCode(0x28, 1, OpCodeForm.ModRM, Mnemonic.sub, OperandType.Eb, OperandType.Gb),
				new OpCode(0x29, 1, OpCodeForm.ModRM, Mnemonic.sub, OperandType.Ev, OperandType.Gv),
				new OpCode(0x2a, 1, OpCodeForm.ModRM, Mnemonic.sub, OperandType.Gb, OperandType.Eb),
				new OpCode(0x2b, 1, OpCodeForm.ModRM, Mnemonic.sub, OperandType.Gv, OperandType.Ev),
				new OpCode(0x2c, 1, OpCodeForm.Normal, Mnemonic.sub, OperandType.AL, OperandType.Ib),
				new OpCode(0x2d, 1, OpCodeForm.Normal, Mnemonic.sub, OperandType.rAX, OperandType.Iz),

				// XOR
				new OpCode(0x30, 1, OpCodeForm.ModRM, Mnemonic.xor, OperandType.Eb, OperandType.Gb),
				new OpCode(0x31, 1, OpCodeForm.ModRM, Mnemonic.xor, OperandType.Ev, OperandType.Gv),
				new OpCode(0x32, 1, OpCodeForm.ModRM, Mnemonic.xor, OperandType.Gb, OperandType.Eb),
				new OpCode(0x33, 1, OpCodeForm.ModRM, Mnemonic.xor, OperandType.Gv, OperandType.Ev),
				new OpCode(0x34, 1, OpCodeForm.Normal, Mnemonic.xor, OperandType.AL, OperandType.Ib),
				new OpCode(0x35, 1, OpCodeForm.Normal, Mnemonic.xor, OperandType.rAX, OperandType.Iz),

				// CMP
				new OpCode(0x38, 1, OpCodeForm.ModRM, Mnemonic.cmp, OperandType.Eb, OperandType.Gb),
				new OpCode(0x39, 1, OpCodeForm.ModRM, Mnemonic.cmp, OperandType.Ev, OperandType.Gv),
				new OpCode(0x3a, 1, OpCodeForm.ModRM, Mnemonic.cmp, OperandType.Gb, OperandType.Eb),
				new OpCode(0x3b, 1, OpCodeForm.ModRM, Mnemonic.cmp, OperandType.Gv, OperandType.Ev),
				new OpCode(0x3c, 1, OpCodeForm.Normal, Mnemonic.cmp, OperandType.AL, OperandType.Ib),
				new OpCode(0x3d, 1, OpCodeForm.Normal, Mnemonic.cmp, OperandType.rAX, OperandType.Iz),

				// PUSH/POP (Registers and Immediates)
				new OpCode(0x50, 1, OpCodeForm.RegCode, Mnemonic.push, OperandType.RegisterRangeRZ),
				new OpCode(0x58, 1, OpCodeForm.RegCode, Mnemonic.pop, OperandType.RegisterRangeRZ),
				new OpCode(0x68, 1, OpCodeForm.Normal, Mnemonic.push, OperandType.Iz),
				new OpCode(0x6a, 1, OpCodeForm.Normal, Mnemonic.push, OperandType.Ib),

				// IMUL
				new OpCode(0x69, 1, OpCodeForm.ModRM, Mnemonic.imul, OperandType.Gv, OperandType.Ev, OperandType.Iz),
				new OpCode(0x6b, 1, OpCodeForm.ModRM, Mnemonic.imul, OperandType.Gv, OperandType.Ev, OperandType.Ib),

				// INS/INSD/OUTS/OUTSD
				new OpCode(0x6c, 1, OpCodeForm.Normal, Mnemonic.ins, OperandType.Yb, OperandType.DX),
				new OpCode(0x6d, 1, OpCodeForm.Normal, Mnemonic.ins, OperandType.Yz, OperandType.DX),
				new OpCode(0x6e, 1, OpCodeForm.Normal, Mnemonic.outs, OperandType.DX, OperandType.Xb),
				new OpCode(0x6f, 1, OpCodeForm.Normal, Mnemonic.outs, OperandType.DX, OperandType.Xz),

				// Jcc (Short)
				new OpCode(0x70, 1, OpCodeForm.Normal, Mnemonic.jo, OperandType.Jb),
				new OpCode(0x71, 1, OpCodeForm.Normal, Mnemonic.jno, OperandType.Jb),
				new OpCode(0x72, 1, OpCodeForm.Normal, Mnemonic.jb, OperandType.Jb),
				new OpCode(0x73, 1, OpCodeForm.Normal, Mnemonic.jae, OperandType.Jb),
				new OpCode(0x74, 1, OpCodeForm.Normal, Mnemonic.je, OperandType.Jb),
				new OpCode(0x75, 1, OpCodeForm.Normal, Mnemonic.jne, OperandType.Jb),
				new OpCode(0x76, 1, OpCodeForm.Normal, Mnemonic.jbe, OperandType.Jb),
				new OpCode(0x77, 1, OpCodeForm.Normal, Mnemonic.ja, OperandType.Jb),
				new OpCode(0x78, 1, OpCodeForm.Normal, Mnemonic.js, OperandType.Jb),
				new OpCode(0x79, 1, OpCodeForm.Normal, Mnemonic.jns, OperandType.Jb),
				new OpCode(0x7a, 1, OpCodeForm.Normal, Mnemonic.jp, OperandType.Jb),
				new OpCode(0x7b, 1, OpCodeForm.Normal, Mnemonic.jnp, OperandType.Jb),
				new OpCode(0x7c, 1, OpCodeForm.Normal, Mnemonic.jl, OperandType.Jb),
				new OpCode(0x7d, 1, OpCodeForm.Normal, Mnemonic.jge, OperandType.Jb),
				new OpCode(0x7e, 1, OpCodeForm.Normal, Mnemonic.jle, OperandType.Jb),
				new OpCode(0x7f, 1, OpCodeForm.Normal, Mnemonic.jg, OperandType.Jb),

				// TEST
				new OpCode(0x84, 1, OpCodeForm.ModRM, Mnemonic.test, OperandType.Eb, OperandType.Gb),
				new OpCode(0x85, 1, OpCodeForm.ModRM, Mnemonic.test, OperandType.Ev, OperandType.Gv),

				// XCHG
				new OpCode(0x86, 1, OpCodeForm.ModRM, Mnemonic.xchg, OperandType.Eb, OperandType.Gb),
				new OpCode(0x87, 1, OpCodeForm.ModRM, Mnemonic.xchg, OperandType.Ev, OperandType.Gv),

				// Load/Store (ModRM octet follows)
				new OpCode(0x88, 1, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Eb, OperandType.Gb),
				new OpCode(0x89, 1, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Ev, OperandType.Gv),
				new OpCode(0x8a, 1, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Gb, OperandType.Eb),
				new OpCode(0x8b, 1, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Gv, OperandType.Ev),
				new OpCode(0x8c, 1, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Ev, OperandType.Sw),
				new OpCode(0x8d, 1, OpCodeForm.ModRM, Mnemonic.lea, OperandType.Gv, OperandType.Mv),
				new OpCode(0x8e, 1, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Sw, OperandType.Ew),

				// NOP and XCHGs
				new OpCode(0x90, 1, OpCodeForm.RegCode, Mnemonic.xchg, OperandType.rAX, OperandType.RegisterRangeRZ),

				// Size/Sign Conversions
				new OpCode(0x98, 1, OpCodeForm.Normal, Mnemonic.cbw, new OperandType[] {}),
				new OpCode(0x99, 1, OpCodeForm.Normal, Mnemonic.cwd, new OperandType[] {}),
				new OpCode(0x9b, 1, OpCodeForm.Normal, Mnemonic.fwait, new OperandType[] {}),

				// PUSHF/POPF
				new OpCode(0x9c, 1, OpCodeForm.Normal, Mnemonic.pushf, new OperandType[] {}),
				new OpCode(0x9d, 1, OpCodeForm.Normal, Mnemonic.popf, new OperandType[] {}),
				new OpCode(0x9e, 1, OpCodeForm.Normal, Mnemonic.sahf, new OperandType[] {}),
				new OpCode(0x9f, 1, OpCodeForm.Normal, Mnemonic.lahf, new OperandType[] {}),

				// MOVs with 64-Displacement (Immediate Address)
				new OpCode(0xa0, 1, OpCodeForm.Normal, Mnemonic.mov, OperandType.AL, OperandType.Ob),
				new OpCode(0xa1, 1, OpCodeForm.Normal, Mnemonic.mov, OperandType.rAX, OperandType.Ov),
				new OpCode(0xa2, 1, OpCodeForm.Normal, Mnemonic.mov, OperandType.Ob, OperandType.AL),
				new OpCode(0xa3, 1, OpCodeForm.Normal, Mnemonic.mov, OperandType.Ov, OperandType.rAX),

				// MOVS/STOS/LODS/SCAS
				new OpCode(0xa4, 1, OpCodeForm.Normal, Mnemonic.movs, OperandType.Xb, OperandType.Yb),
				new OpCode(0xa5, 1, OpCodeForm.Normal, Mnemonic.movs, OperandType.Xv, OperandType.Yv),
				new OpCode(0xa6, 1, OpCodeForm.Normal, Mnemonic.cmps, OperandType.Xb, OperandType.Yb),
				new OpCode(0xa7, 1, OpCodeForm.Normal, Mnemonic.cmps, OperandType.Xv, OperandType.Yv),
				new OpCode(0xa8, 1, OpCodeForm.Normal, Mnemonic.test, OperandType.AL, OperandType.Ib),
				new OpCode(0xa9, 1, OpCodeForm.Normal, Mnemonic.test, OperandType.rAX, OperandType.Iz),
				new OpCode(0xaa, 1, OpCodeForm.Normal, Mnemonic.stos, OperandType.Yb, OperandType.AL),
				new OpCode(0xab, 1, OpCodeForm.Normal, Mnemonic.stos, OperandType.Yv, OperandType.rAX),
				new OpCode(0xac, 1, OpCodeForm.Normal, Mnemonic.lods, OperandType.AL, OperandType.Xb),
				new OpCode(0xad, 1, OpCodeForm.Normal, Mnemonic.lods, OperandType.rAX, OperandType.Xv),
				new OpCode(0xae, 1, OpCodeForm.Normal, Mnemonic.scas, OperandType.AL, OperandType.Yb),
				new OpCode(0xaf, 1, OpCodeForm.Normal, Mnemonic.scas, OperandType.rAX, OperandType.Yv),

				// MOV (Immediates)
				new OpCode(0xb0, 1, OpCodeForm.RegCode, Mnemonic.mov, OperandType.RegisterRangeRB, OperandType.Ib),
				new OpCode(0xb8, 1, OpCodeForm.RegCode, Mnemonic.mov, OperandType.RegisterRangeRZ, OperandType.Iv),

				// RETs
				new OpCode(0xc2, 1, OpCodeForm.Normal, Mnemonic.ret, OperandType.Iw),
				new OpCode(0xc3, 1, OpCodeForm.Normal, Mnemonic.ret, new OperandType[] {}),
				new OpCode(0xc8, 1, OpCodeForm.Normal, Mnemonic.enter, OperandType.Iw, OperandType.Ib),
				new OpCode(0xc9, 1, OpCodeForm.Normal, Mnemonic.leave, new OperandType[] {}),
				new OpCode(0xca, 1, OpCodeForm.Normal, Mnemonic.retf, OperandType.Iw),
				new OpCode(0xcb, 1, OpCodeForm.Normal, Mnemonic.retf, new OperandType[] {}),

				// INTs
				new OpCode(0xcc, 1, OpCodeForm.Normal, Mnemonic.int3, new OperandType[] {}),
				new OpCode(0xcd, 1, OpCodeForm.Normal, Mnemonic.@int, OperandType.Ib),
				new OpCode(0xcf, 1, OpCodeForm.Normal, Mnemonic.iret, new OperandType[] {}),
				new OpCode(0xd7, 1, OpCodeForm.Normal, Mnemonic.xlatb, new OperandType[] {}),

				// loopXX
				new OpCode(0xe0, 1, OpCodeForm.Normal, Mnemonic.loopne, OperandType.Jb),
				new OpCode(0xe1, 1, OpCodeForm.Normal, Mnemonic.loope, OperandType.Jb),
				new OpCode(0xe2, 1, OpCodeForm.Normal, Mnemonic.loop, OperandType.Jb),
				new OpCode(0xe3, 1, OpCodeForm.Normal, Mnemonic.jcxz, OperandType.Jb),

				// IN/OUT immediates
				new OpCode(0xe4, 1, OpCodeForm.Normal, Mnemonic.@in, OperandType.AL, OperandType.Ib),
				new OpCode(0xe5, 1, OpCodeForm.Normal, Mnemonic.@in, OperandType.eAX, OperandType.Ib),
				new OpCode(0xe6, 1, OpCodeForm.Normal, Mnemonic.@out, OperandType.Ib, OperandType.AL),
				new OpCode(0xe7, 1, OpCodeForm.Normal, Mnemonic.@out, OperandType.Ib, OperandType.eAX),

				// CALLs/JMPs + IN/OUT EDX
				new OpCode(0xe8, 1, OpCodeForm.Normal, Mnemonic.call, OperandType.Jz),
				new OpCode(0xe9, 1, OpCodeForm.Normal, Mnemonic.jmp, OperandType.Jz),
				new OpCode(0xeb, 1, OpCodeForm.Normal, Mnemonic.jmp, OperandType.Jb),
				new OpCode(0xec, 1, OpCodeForm.Normal, Mnemonic.@in, OperandType.AL, OperandType.DX),
				new OpCode(0xed, 1, OpCodeForm.Normal, Mnemonic.@in, OperandType.eAX, OperandType.DX),
				new OpCode(0xee, 1, OpCodeForm.Normal, Mnemonic.@out, OperandType.DX, OperandType.AL),
				new OpCode(0xef, 1, OpCodeForm.Normal, Mnemonic.@out, OperandType.DX, OperandType.eAX),

				// HLTs & CMCs
				new OpCode(0xf4, 1, OpCodeForm.Normal, Mnemonic.hlt, new OperandType[] {}),
				new OpCode(0xf5, 1, OpCodeForm.Normal, Mnemonic.cmc, new OperandType[] {}),

				// CLs & STs
				new OpCode(0xf8, 1, OpCodeForm.Normal, Mnemonic.clc, new OperandType[] {}),
				new OpCode(0xf9, 1, OpCodeForm.Normal, Mnemonic.stc, new OperandType[] {}),
				new OpCode(0xfa, 1, OpCodeForm.Normal, Mnemonic.cli, new OperandType[] {}),
				new OpCode(0xfb, 1, OpCodeForm.Normal, Mnemonic.sti, new OperandType[] {}),
				new OpCode(0xfc, 1, OpCodeForm.Normal, Mnemonic.cld, new OperandType[] {}),
				new OpCode(0xfd, 1, OpCodeForm.Normal, Mnemonic.std, new OperandType[] {}),

				//////////////////////////////////////////////
				// 2 BYTES OPCODES (ESCAPE + OPCODE)        //
				////////////////////////////////////////////

				// LARs/LSLs
				new OpCode(0x0f02, 2, OpCodeForm.ModRM, Mnemonic.lar, OperandType.Gv, OperandType.Ew),
				new OpCode(0x0f03, 2, OpCodeForm.ModRM, Mnemonic.lsl, OperandType.Gv, OperandType.Ew),

				// SYSCALL/CLTS/SYSRETQ
				new OpCode(0x0f05, 2, OpCodeForm.Normal, Mnemonic.syscall, new OperandType[] {}),

				new OpCode(0x0f06, 2, OpCodeForm.Normal, Mnemonic.clts, new OperandType[] {}),
				new OpCode(0x0f07, 2, OpCodeForm.Normal, Mnemonic.sysret, new OperandType[] {}),

				// INVD/WBINVD/UD2
				new OpCode(0x0f08, 2, OpCodeForm.Normal, Mnemonic.invd, new OperandType[] {}),
				new OpCode(0x0f09, 2, OpCodeForm.Normal, Mnemonic.wbinvd, new OperandType[] {}),

				new OpCode(0x0f0b, 2, OpCodeForm.Normal, Mnemonic.ud2, new OperandType[] {}),

				// NOP (Multi-Byte)
				new OpCode(0x0f0d, 2, OpCodeForm.ModRM, Mnemonic.nop, OperandType.Ev),

				// MOV(U/L/H)PS
				new OpCode(0x0f10, 2, OpCodeForm.Normal, Mnemonic.movups, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f11, 2, OpCodeForm.Normal, Mnemonic.movups, OperandType.Wps, OperandType.Vps),
				new OpCode(0x0f12, 2, OpCodeForm.Normal, Mnemonic.movlps, OperandType.Vq, OperandType.Mq),
				new OpCode(0x0f13, 2, OpCodeForm.Normal, Mnemonic.movlps, OperandType.Mq, OperandType.Vq),
				new OpCode(0x0f14, 2, OpCodeForm.Normal, Mnemonic.unpcklps, OperandType.Vps, OperandType.Wq),
				new OpCode(0x0f15, 2, OpCodeForm.Normal, Mnemonic.unpckhps, OperandType.Vps, OperandType.Wq),
				new OpCode(0x0f16, 2, OpCodeForm.Normal, Mnemonic.movhps, OperandType.Vq, OperandType.Mq),
				new OpCode(0x0f17, 2, OpCodeForm.Normal, Mnemonic.movhps, OperandType.Mq, OperandType.Vq),

				new OpCode(0x0f1f, 2, OpCodeForm.ModRM, Mnemonic.nop, OperandType.Ev),

				// MOV Cn/Dn
				new OpCode(0x0f20, 2, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Rd, OperandType.Cd),
				new OpCode(0x0f21, 2, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Rd, OperandType.Dd),
				new OpCode(0x0f22, 2, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Cd, OperandType.Rd),
				new OpCode(0x0f23, 2, OpCodeForm.ModRM, Mnemonic.mov, OperandType.Dd, OperandType.Rd),

				// MOV(A/NT)PS / CVT(,T)PI2PS / CVT(,T)PS2PI / (,U)COMISS
				new OpCode(0x0f28, 2, OpCodeForm.Normal, Mnemonic.movaps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f29, 2, OpCodeForm.Normal, Mnemonic.movaps, OperandType.Wps, OperandType.Vps),
				new OpCode(0x0f2a, 2, OpCodeForm.Normal, Mnemonic.cvtpi2ps, OperandType.Vps, OperandType.Qq),
				new OpCode(0x0f2b, 2, OpCodeForm.Normal, Mnemonic.movntps, OperandType.Mps, OperandType.Vps),
				new OpCode(0x0f2c, 2, OpCodeForm.Normal, Mnemonic.cvttps2pi, OperandType.Qq, OperandType.Wps),
				new OpCode(0x0f2d, 2, OpCodeForm.Normal, Mnemonic.cvtps2pi, OperandType.Qq, OperandType.Wps),
				new OpCode(0x0f2e, 2, OpCodeForm.Normal, Mnemonic.ucomiss, OperandType.Vss, OperandType.Wss),
				new OpCode(0x0f2f, 2, OpCodeForm.Normal, Mnemonic.comiss, OperandType.Vps, OperandType.Wps),

				// WRMSR/RDTSC/RDMSR/RDPMC/SYSENTER/SYSEXIT
				new OpCode(0x0f30, 2, OpCodeForm.Normal, Mnemonic.wrmsr, new OperandType[] {}),
				new OpCode(0x0f31, 2, OpCodeForm.Normal, Mnemonic.rdtsc, new OperandType[] {}),
				new OpCode(0x0f32, 2, OpCodeForm.Normal, Mnemonic.rdmsr, new OperandType[] {}),
				new OpCode(0x0f33, 2, OpCodeForm.Normal, Mnemonic.rdpmc, new OperandType[] {}),

				new OpCode(0x0f34, 2, OpCodeForm.Normal, Mnemonic.sysenter, new OperandType[] {}),
				new OpCode(0x0f35, 2, OpCodeForm.Normal, Mnemonic.sysexit, new OperandType[] {}),

				// CMOVcc
				new OpCode(0x0f40, 2, OpCodeForm.ModRM, Mnemonic.cmovo, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f41, 2, OpCodeForm.ModRM, Mnemonic.cmovno, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f42, 2, OpCodeForm.ModRM, Mnemonic.cmovb, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f43, 2, OpCodeForm.ModRM, Mnemonic.cmovae, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f44, 2, OpCodeForm.ModRM, Mnemonic.cmove, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f45, 2, OpCodeForm.ModRM, Mnemonic.cmovne, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f46, 2, OpCodeForm.ModRM, Mnemonic.cmovbe, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f47, 2, OpCodeForm.ModRM, Mnemonic.cmova, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f48, 2, OpCodeForm.ModRM, Mnemonic.cmovs, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f49, 2, OpCodeForm.ModRM, Mnemonic.cmovns, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f4a, 2, OpCodeForm.ModRM, Mnemonic.cmovp, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f4b, 2, OpCodeForm.ModRM, Mnemonic.cmovnp, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f4c, 2, OpCodeForm.ModRM, Mnemonic.cmovl, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f4d, 2, OpCodeForm.ModRM, Mnemonic.cmovge, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f4e, 2, OpCodeForm.ModRM, Mnemonic.cmovle, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0f4f, 2, OpCodeForm.ModRM, Mnemonic.cmovg, OperandType.Gv, OperandType.Ev),

				// MOVMSKPS
				new OpCode(0x0f50, 2, OpCodeForm.Normal, Mnemonic.movmskps, OperandType.Gd, OperandType.Ups),

				// SQRTPS/RSQRTPS/RCPPS
				new OpCode(0x0f51, 2, OpCodeForm.Normal, Mnemonic.sqrtps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f52, 2, OpCodeForm.Normal, Mnemonic.rsqrtps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f53, 2, OpCodeForm.Normal, Mnemonic.rcpps, OperandType.Vps, OperandType.Wps),

				// ANDPS/ANDNPS/ORPS/XORPS
				new OpCode(0x0f54, 2, OpCodeForm.Normal, Mnemonic.andps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f55, 2, OpCodeForm.Normal, Mnemonic.andnps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f56, 2, OpCodeForm.Normal, Mnemonic.orps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f57, 2, OpCodeForm.Normal, Mnemonic.xorps, OperandType.Vps, OperandType.Wps),

				// ADDPS/MULPS/SUBPS/MINPS/DIVPS/MAXPS
				new OpCode(0x0f58, 2, OpCodeForm.Normal, Mnemonic.addps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f59, 2, OpCodeForm.Normal, Mnemonic.mulps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f5a, 2, OpCodeForm.Normal, Mnemonic.cvtps2pd, OperandType.Vpd, OperandType.Wpd),
				new OpCode(0x0f5b, 2, OpCodeForm.Normal, Mnemonic.cvtdq2ps, OperandType.Vps, OperandType.Wq),
				new OpCode(0x0f5c, 2, OpCodeForm.Normal, Mnemonic.subps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f5d, 2, OpCodeForm.Normal, Mnemonic.minps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f5e, 2, OpCodeForm.Normal, Mnemonic.divps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f5f, 2, OpCodeForm.Normal, Mnemonic.maxps, OperandType.Vps, OperandType.Wps),

				// PUNPCKL/PACKSSWB/PCMPGT/PACKUSWB/PUNPCKH/PACKSSDW/PUNPCK
				new OpCode(0x0f60, 2, OpCodeForm.Normal, Mnemonic.punpcklbw, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f61, 2, OpCodeForm.Normal, Mnemonic.punpcklwd, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f62, 2, OpCodeForm.Normal, Mnemonic.punpckldq, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f63, 2, OpCodeForm.Normal, Mnemonic.packsswd, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f64, 2, OpCodeForm.Normal, Mnemonic.pcmpgtb, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f65, 2, OpCodeForm.Normal, Mnemonic.pcmpgtw, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f66, 2, OpCodeForm.Normal, Mnemonic.pcmpgtd, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f67, 2, OpCodeForm.Normal, Mnemonic.packuswb, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f68, 2, OpCodeForm.Normal, Mnemonic.punpckhbw, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f69, 2, OpCodeForm.Normal, Mnemonic.punpckhwd, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f6a, 2, OpCodeForm.Normal, Mnemonic.punpckhdq, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f6b, 2, OpCodeForm.Normal, Mnemonic.packssdw, OperandType.Pq, OperandType.Qd),
				new OpCode(0x0f6c, 2, OpCodeForm.Normal, Mnemonic.punpcklqdq, OperandType.Vdq, OperandType.Wdq),
				new OpCode(0x0f6d, 2, OpCodeForm.Normal, Mnemonic.punpckhqdq, OperandType.Vdq, OperandType.Wdq),

				// MOV (MMX/SSE2)
				new OpCode(0x0f6e, 2, OpCodeForm.Normal, Mnemonic.mov, OperandType.Pd, OperandType.Ed),
				new OpCode(0x0f6f, 2, OpCodeForm.Normal, Mnemonic.mov, OperandType.Pq, OperandType.Qq),

				// PSHUFW
				new OpCode(0x0f70, 2, OpCodeForm.Normal, Mnemonic.pshufw, OperandType.Pq, OperandType.Qq, OperandType.Ib),

				// PCMPEQ (B/W/D)
				new OpCode(0x0f74, 2, OpCodeForm.Normal, Mnemonic.pcmpeqb, OperandType.Pq, OperandType.Qq),
				new OpCode(0x0f75, 2, OpCodeForm.Normal, Mnemonic.pcmpeqw, OperandType.Pq, OperandType.Qq),
				new OpCode(0x0f76, 2, OpCodeForm.Normal, Mnemonic.pcmpeqd, OperandType.Pq, OperandType.Qq),

				// EMMS
				new OpCode(0x0f77, 2, OpCodeForm.Normal, Mnemonic.emms, new OperandType[] {}),

				// VMREAD/VMWRITE
				new OpCode(0x0f78, 2, OpCodeForm.Normal, Mnemonic.vmread, OperandType.Ed, OperandType.Gd),
				new OpCode(0x0f79, 2, OpCodeForm.Normal, Mnemonic.vmwrite, OperandType.Ed, OperandType.Gd),

				// HADDPS/HSUBPS/MOV/DQ2Q/MOVQ2DQ
				new OpCode(0x0f7c, 2, OpCodeForm.Normal, Mnemonic.haddps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f7d, 2, OpCodeForm.Normal, Mnemonic.hsubps, OperandType.Vps, OperandType.Wps),
				new OpCode(0x0f7e, 2, OpCodeForm.Normal, Mnemonic.mov, OperandType.Ed, OperandType.Pd),

				new OpCode(0x0f7f, 2, OpCodeForm.Normal, Mnemonic.mov, OperandType.Qq, OperandType.Pq),

				// Jcc (Long)
				new OpCode(0x0f80, 2, OpCodeForm.Normal, Mnemonic.jo, OperandType.Jz),
				new OpCode(0x0f81, 2, OpCodeForm.Normal, Mnemonic.jno, OperandType.Jz),
				new OpCode(0x0f82, 2, OpCodeForm.Normal, Mnemonic.jb, OperandType.Jz),
				new OpCode(0x0f83, 2, OpCodeForm.Normal, Mnemonic.jae, OperandType.Jz),
				new OpCode(0x0f84, 2, OpCodeForm.Normal, Mnemonic.je, OperandType.Jz),
				new OpCode(0x0f85, 2, OpCodeForm.Normal, Mnemonic.jne, OperandType.Jz),
				new OpCode(0x0f86, 2, OpCodeForm.Normal, Mnemonic.jbe, OperandType.Jz),
				new OpCode(0x0f87, 2, OpCodeForm.Normal, Mnemonic.ja, OperandType.Jz),
				new OpCode(0x0f88, 2, OpCodeForm.Normal, Mnemonic.js, OperandType.Jz),
				new OpCode(0x0f89, 2, OpCodeForm.Normal, Mnemonic.jns, OperandType.Jz),
				new OpCode(0x0f8a, 2, OpCodeForm.Normal, Mnemonic.jp, OperandType.Jz),
				new OpCode(0x0f8b, 2, OpCodeForm.Normal, Mnemonic.jnp, OperandType.Jz),
				new OpCode(0x0f8c, 2, OpCodeForm.Normal, Mnemonic.jl, OperandType.Jz),
				new OpCode(0x0f8d, 2, OpCodeForm.Normal, Mnemonic.jge, OperandType.Jz),
				new OpCode(0x0f8e, 2, OpCodeForm.Normal, Mnemonic.jle, OperandType.Jz),
				new OpCode(0x0f8f, 2, OpCodeForm.Normal, Mnemonic.jg, OperandType.Jz),

				// SETcc
				new OpCode(0x0f90, 2, OpCodeForm.Normal, Mnemonic.seto, OperandType.Eb),
				new OpCode(0x0f91, 2, OpCodeForm.Normal, Mnemonic.setno, OperandType.Eb),
				new OpCode(0x0f92, 2, OpCodeForm.Normal, Mnemonic.setb, OperandType.Eb),
				new OpCode(0x0f93, 2, OpCodeForm.Normal, Mnemonic.setae, OperandType.Eb),
				new OpCode(0x0f94, 2, OpCodeForm.Normal, Mnemonic.sete, OperandType.Eb),
				new OpCode(0x0f95, 2, OpCodeForm.Normal, Mnemonic.setne, OperandType.Eb),
				new OpCode(0x0f96, 2, OpCodeForm.Normal, Mnemonic.setbe, OperandType.Eb),
				new OpCode(0x0f97, 2, OpCodeForm.Normal, Mnemonic.seta, OperandType.Eb),
				new OpCode(0x0f98, 2, OpCodeForm.Normal, Mnemonic.sets, OperandType.Eb),
				new OpCode(0x0f99, 2, OpCodeForm.Normal, Mnemonic.setns, OperandType.Eb),
				new OpCode(0x0f9a, 2, OpCodeForm.Normal, Mnemonic.setp, OperandType.Eb),
				new OpCode(0x0f9b, 2, OpCodeForm.Normal, Mnemonic.setnp, OperandType.Eb),
				new OpCode(0x0f9c, 2, OpCodeForm.Normal, Mnemonic.setl, OperandType.Eb),
				new OpCode(0x0f9d, 2, OpCodeForm.Normal, Mnemonic.setge, OperandType.Eb),
				new OpCode(0x0f9e, 2, OpCodeForm.Normal, Mnemonic.setle, OperandType.Eb),
				new OpCode(0x0f9f, 2, OpCodeForm.Normal, Mnemonic.setg, OperandType.Eb),

				// PUSH/POP
				new OpCode(0x0fa0, 2, OpCodeForm.Normal, Mnemonic.push, OperandType.FS),
				new OpCode(0x0fa1, 2, OpCodeForm.Normal, Mnemonic.pop, OperandType.FS),

				// CPUID
				new OpCode(0x0fa2, 2, OpCodeForm.Normal, Mnemonic.cpuid, new OperandType[] {}),

				// BT
				new OpCode(0x0fa3, 2, OpCodeForm.Normal, Mnemonic.bt, OperandType.Ev, OperandType.Gv),

				// SHLD/SHRD
				new OpCode(0x0fa4, 2, OpCodeForm.Normal, Mnemonic.shld, OperandType.Ev, OperandType.Gv, OperandType.Ib),
				new OpCode(0x0fa5, 2, OpCodeForm.Normal, Mnemonic.shld, OperandType.Ev, OperandType.Gv, OperandType.CL),
				new OpCode(0x0fa8, 2, OpCodeForm.Normal, Mnemonic.push, OperandType.GS),
				new OpCode(0x0fa9, 2, OpCodeForm.Normal, Mnemonic.pop, OperandType.GS),

				// RSM
				new OpCode(0x0faa, 2, OpCodeForm.Normal, Mnemonic.rsm, new OperandType[] {}),

				// BTS
				new OpCode(0x0fab, 2, OpCodeForm.Normal, Mnemonic.bts, OperandType.Ev, OperandType.Gv),

				// SHRD
				new OpCode(0x0fac, 2, OpCodeForm.Normal, Mnemonic.shrd, OperandType.Ev, OperandType.Gv, OperandType.Ib),
				new OpCode(0x0fad, 2, OpCodeForm.Normal, Mnemonic.shrd, OperandType.Ev, OperandType.Gv, OperandType.CL),

				// IMUL
				new OpCode(0x0faf, 2, OpCodeForm.Normal, Mnemonic.imul, OperandType.Gv, OperandType.Ev),

				// CMPXCHG
				new OpCode(0x0fb0, 2, OpCodeForm.Normal, Mnemonic.cmpxchg, OperandType.Eb, OperandType.Gb),
				new OpCode(0x0fb1, 2, OpCodeForm.Normal, Mnemonic.cmpxchg, OperandType.Ev, OperandType.Gv),

				// (L)SS
				new OpCode(0x0fb2, 2, OpCodeForm.Normal, Mnemonic.lss, OperandType.Gv, OperandType.Mp),

				// BTR
				new OpCode(0x0fb3, 2, OpCodeForm.Normal, Mnemonic.btr, OperandType.Ev, OperandType.Gv),

				// (L)FS/(L)GS
				new OpCode(0x0fb4, 2, OpCodeForm.Normal, Mnemonic.lfs, OperandType.Gv, OperandType.Mp),
				new OpCode(0x0fb5, 2, OpCodeForm.Normal, Mnemonic.lgs, OperandType.Gv, OperandType.Mp),

				// MOVZX
				new OpCode(0x0fb6, 2, OpCodeForm.Normal, Mnemonic.movzx, OperandType.Gv, OperandType.Eb),
				new OpCode(0x0fb7, 2, OpCodeForm.Normal, Mnemonic.movzx, OperandType.Gv, OperandType.Ew),

				// BtX
				new OpCode(0x0fbb, 2, OpCodeForm.Normal, Mnemonic.btc, OperandType.Ev, OperandType.Gv),
				new OpCode(0x0fbc, 2, OpCodeForm.Normal, Mnemonic.bsf, OperandType.Gv, OperandType.Ev),
				new OpCode(0x0fbd, 2, OpCodeForm.Normal, Mnemonic.bsr, OperandType.Gv, OperandType.Ev),

				// MOVSX
				new OpCode(0x0fbe, 2, OpCodeForm.Normal, Mnemonic.movsx, OperandType.Gv, OperandType.Eb),
				new OpCode(0x0fbf, 2, OpCodeForm.Normal, Mnemonic.movsx, OperandType.Gv, OperandType.Ew),

				// XADD
				new OpCode(0x0fc0, 2, OpCodeForm.Normal, Mnemonic.xadd, OperandType.Eb, OperandType.Gb),
				new OpCode(0x0fc1, 2, OpCodeForm.Normal, Mnemonic.xadd, OperandType.Ev, OperandType.Gv),

				// CMPPS
				new OpCode(0x0fc2, 2, OpCodeForm.Normal, Mnemonic.cmpps, OperandType.Vps, OperandType.Wps, OperandType.Ib),

				// MOVNTI
				new OpCode(0x0fc3, 2, OpCodeForm.Normal, Mnemonic.movnti, OperandType.Md, OperandType.Gd),

				// PINSRW
				new OpCode(0x0fc4, 2, OpCodeForm.Normal, Mnemonic.pinsrw, OperandType.Pq, OperandType.Ew, OperandType.Ib), });
        }

        /// <summary>
        /// Builds the groups in which one opcode key leads to several mnemonics. Each group holds
        /// ExtendedOpCode entries tied to a ModRM built with FromNnn, FromModRMNnn or a raw byte,
        /// plus a dictionary of default operand types per opcode. Those dictionary keys are all
        /// that IsExtendedOpCode tests. The order of the final AddRange decides which group
        /// GetExtendedOpCode tries first when two groups share a key.
        /// </summary>
        protected virtual void DefineExtendedOpCodeGroups(List<ExtendedOpCodeGroup> groups)
        {
            // Eight entries for FromNnn 0 to 7 give one mnemonic for each value of that field,
            // from add through cmp. One group serves four opcode bytes, because the keys below are
            // added to this same group.
            var group1 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.add, ModRM.FromNnn(0))),
				(new ExtendedOpCode(Mnemonic.or, ModRM.FromNnn(1))),
				(new ExtendedOpCode(Mnemonic.adc, ModRM.FromNnn(2))),
				(new ExtendedOpCode(Mnemonic.sbb, ModRM.FromNnn(3))),
				(new ExtendedOpCode(Mnemonic.and, ModRM.FromNnn(4))),
				(new ExtendedOpCode(Mnemonic.sub, ModRM.FromNnn(5))),
				(new ExtendedOpCode(Mnemonic.xor, ModRM.FromNnn(6))),
				(new ExtendedOpCode(Mnemonic.cmp, ModRM.FromNnn(7)))  });
            // The four keys share the eight mnemonics but not their operands. 0x80 gets Eb, Ib,
            // 0x81 gets Ev, Iz, and 0x83 takes a byte immediate against a full-size destination.
            // 0x82 repeats the 0x80 list.
            group1.OperandTypesByOpCode[0x80] = new OperandType[] { OperandType.Eb, OperandType.Ib };
            group1.OperandTypesByOpCode[0x81] = new OperandType[] { OperandType.Ev, OperandType.Iz };
            group1.OperandTypesByOpCode[0x82] = new OperandType[] { OperandType.Eb, OperandType.Ib };
            group1.OperandTypesByOpCode[0x83] = new OperandType[] { OperandType.Ev, OperandType.Ib };

            // Group 1A needs to be dealt with likewise...
            var group1A = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
                (new ExtendedOpCode(Mnemonic.pop, ModRM.FromNnn(0)))
            });
            // A single entry, pop at FromNnn 0, reached only through key 0x8f with one Ev operand.
            group1A.OperandTypesByOpCode[0x8f] = new OperandType[] { OperandType.Ev };

            // Rotate and shift mnemonics at FromNnn 0 to 5 and 7. Six opcode keys are registered
            // below for this one group.
            var group2 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.rol, ModRM.FromNnn(0))),
				(new ExtendedOpCode(Mnemonic.ror, ModRM.FromNnn(1))),
				(new ExtendedOpCode(Mnemonic.rcl, ModRM.FromNnn(2))),
				(new ExtendedOpCode(Mnemonic.rcr, ModRM.FromNnn(3))),
				(new ExtendedOpCode(Mnemonic.shl, ModRM.FromNnn(4))),
				(new ExtendedOpCode(Mnemonic.shr, ModRM.FromNnn(5))),
				(new ExtendedOpCode(Mnemonic.sar, ModRM.FromNnn(7)))  });
            // The six keys differ only in where the count comes from. 0xc0 and 0xc1 add an Ib
            // immediate, 0xd0 and 0xd1 list the destination alone, and 0xd2 and 0xd3 add CL. The b
            // or v suffix on the first operand follows the low bit of the key in each pair.
            group2.OperandTypesByOpCode[0xc0] = new OperandType[] { OperandType.Eb, OperandType.Ib };
            group2.OperandTypesByOpCode[0xc1] = new OperandType[] { OperandType.Ev, OperandType.Ib };
            group2.OperandTypesByOpCode[0xd0] = new OperandType[] { OperandType.Eb };
            group2.OperandTypesByOpCode[0xd1] = new OperandType[] { OperandType.Ev };
            group2.OperandTypesByOpCode[0xd2] = new OperandType[] { OperandType.Eb, OperandType.CL };
            group2.OperandTypesByOpCode[0xd3] = new OperandType[] { OperandType.Ev, OperandType.CL };

            // Holds only test at FromNnn 0. Its keys 0xf6 and 0xf7 are also registered by group4
            // for the other mnemonics of those bytes, so IsExtendedOpCode is true for them through
            // either group. GetExtendedOpCode consults group3 first because it comes earlier in
            // the AddRange list.
            var group3 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.test, ModRM.FromNnn(0)))  });
            // test carries an immediate (Ib or Iz), unlike the group4 mnemonics under the same
            // keys, which list only the target operand.
            group3.OperandTypesByOpCode[0xf6] = new OperandType[] { OperandType.Eb, OperandType.Ib };
            group3.OperandTypesByOpCode[0xf7] = new OperandType[] { OperandType.Ev, OperandType.Iz };

            // not, neg, mul, imul, div and idiv at FromNnn 2 to 7, under the same keys as group3.
            var group4 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.not, ModRM.FromNnn(2))),
				(new ExtendedOpCode(Mnemonic.neg, ModRM.FromNnn(3))),
				(new ExtendedOpCode(Mnemonic.mul, ModRM.FromNnn(4))),
				(new ExtendedOpCode(Mnemonic.imul, ModRM.FromNnn(5))),
				(new ExtendedOpCode(Mnemonic.div, ModRM.FromNnn(6))),
				(new ExtendedOpCode(Mnemonic.idiv, ModRM.FromNnn(7)))  });
            // Single-operand defaults for the same two bytes; which of group3 or group4 answers
            // depends on HasOpCodeExtensionPair being false in group3 for these FromNnn values.
            group4.OperandTypesByOpCode[0xf6] = new OperandType[] { OperandType.Eb };
            group4.OperandTypesByOpCode[0xf7] = new OperandType[] { OperandType.Ev };

            var group5 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.inc, ModRM.FromNnn(0))),
				(new ExtendedOpCode(Mnemonic.dec, ModRM.FromNnn(1)))  });
            // Only the byte-sized form 0xfe is keyed here. inc and dec on 0xff appear again in
            // group6 with an Ev operand.
            group5.OperandTypesByOpCode[0xfe] = new OperandType[] { OperandType.Eb };

            // Five entries at FromNnn 0, 1, 2, 4 and 6 under key 0xff. Values 3 and 5 are absent
            // here and appear in group7 under the same key.
            var group6 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
                // Note that the 'push' here should be considered as 'push near'.
				(new ExtendedOpCode(Mnemonic.inc, ModRM.FromNnn(0))),
				(new ExtendedOpCode(Mnemonic.dec, ModRM.FromNnn(1))),
				(new ExtendedOpCode(Mnemonic.call, ModRM.FromNnn(2))),
				(new ExtendedOpCode(Mnemonic.jmp, ModRM.FromNnn(4))),
				(new ExtendedOpCode(Mnemonic.push, ModRM.FromNnn(6)))  });
            // Ev is the default operand list for every entry in this group.
            group6.OperandTypesByOpCode[0xff] = new OperandType[] { OperandType.Ev };

            // I'm hoping this is correct, since the documentation doesn't say that group 7 is an
            // extended opcode group, like this, nor does the distorm64 source code (I guess the
            // two guys at the beginning found all of the opcode docs online, but there's a lot more
            // that just can't be found online without a lot of probing or a lot of source checking).
            var group7 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.callf, ModRM.FromNnn(3))),
				(new ExtendedOpCode(Mnemonic.jmpf, ModRM.FromNnn(5)))  });
            // Shares key 0xff with group6 but defaults to an Ep operand. Because group6 comes
            // first in the AddRange list, this group answers only when group6 reports no match.
            group7.OperandTypesByOpCode[0xff] = new OperandType[] { OperandType.Ep };

            // Six system mnemonics at FromNnn 0 to 5.
            var group8 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.sldt, ModRM.FromNnn(0))),
				(new ExtendedOpCode(Mnemonic.str, ModRM.FromNnn(1))),
				(new ExtendedOpCode(Mnemonic.lldt, ModRM.FromNnn(2))),
				(new ExtendedOpCode(Mnemonic.ltr, ModRM.FromNnn(3))),
				(new ExtendedOpCode(Mnemonic.verr, ModRM.FromNnn(4))),
				(new ExtendedOpCode(Mnemonic.verw, ModRM.FromNnn(5)))  });
            // The key is a two-byte value with the escape byte on top, so a caller must pass
            // 0x0f00, not 0x00, to reach this group. 0x00 as a one-byte value is the add entry in
            // the simple table.
            group8.OperandTypesByOpCode[0x0f00] = new OperandType[] { OperandType.Rv };

            // Every entry is built with FromModRMNnn instead of FromNnn and passes true for both
            // flag arguments, so each one is pinned by three values rather than one. Several
            // entries share their first and third arguments and differ in the second, e.g. monitor
            // (3, 0, 1) and mwait (3, 1, 1).
            var group7_2 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
                // This group is weird, and needs extra properties to deal with the large displacement reads;
                // what this means is that the "full-form" of this instructions is "vmcall/vmlaunch..." and
                // such, but if you introduce a non-zero displacement, the instructions change to something
                // else entirely.  As is, this doesn't allow for invalid instruction to be recognized; I'm
                // assuming that 'vmexit' and such that are designated as valid, actually may or may not exist.
				(new ExtendedOpCode(Mnemonic.vmcall, ModRM.FromModRMNnn(3, 1, 0), true, true)),
				(new ExtendedOpCode(Mnemonic.vmlaunch, ModRM.FromModRMNnn(3, 2, 0), true, true)),
				(new ExtendedOpCode(Mnemonic.vmresume, ModRM.FromModRMNnn(3, 3, 0), true, true)),
				(new ExtendedOpCode(Mnemonic.vmxoff, ModRM.FromModRMNnn(3, 4, 0), true, true)),
				(new ExtendedOpCode(Mnemonic.monitor, ModRM.FromModRMNnn(3, 0, 1), true, true)),
				(new ExtendedOpCode(Mnemonic.mwait, ModRM.FromModRMNnn(3, 1, 1), true, true)),
				(new ExtendedOpCode(Mnemonic.swapgs, ModRM.FromModRMNnn(3, 0, 7), true, true))  });
            // The default operand list is empty, and no entry here passes its own list.
            group7_2.OperandTypesByOpCode[0x0f01] = new OperandType[] { };

            // Registers 0x0f01 a second time. group7_2 comes before this group in the AddRange
            // list, so GetExtendedOpCode tries those narrower entries before these FromNnn
            // entries.
            var group7_1 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.sgdt, ModRM.FromNnn(0))),
				(new ExtendedOpCode(Mnemonic.sidt, ModRM.FromNnn(1))),
				(new ExtendedOpCode(Mnemonic.lgdt, ModRM.FromNnn(2))),
				(new ExtendedOpCode(Mnemonic.lidt, ModRM.FromNnn(3))),
                (new ExtendedOpCode(Mnemonic.smsw, ModRM.FromNnn(4), false, false, new OperandType[] { OperandType.Mw })),
                (new ExtendedOpCode(Mnemonic.lmsw, ModRM.FromNnn(6), false, false, new OperandType[] { OperandType.Ew })),
                (new ExtendedOpCode(Mnemonic.invlpg, ModRM.FromNnn(7), false, false, new OperandType[] { OperandType.Mb }))  });
            // Ms is the default for entries that pass no list. smsw, lmsw and invlpg each pass
            // their own list (Mw, Ew and Mb), with false for both flag arguments.
            group7_1.OperandTypesByOpCode[0x0f01] = new OperandType[] { OperandType.Ms };

            // Only FromNnn 4 to 7 have entries. The Ex, Ib default pairs a target with the byte
            // immediate for bt, bts, btr and btc under key 0x0fba.
            var group8_1 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.bt, ModRM.FromNnn(4))),
				(new ExtendedOpCode(Mnemonic.bts, ModRM.FromNnn(5))),
				(new ExtendedOpCode(Mnemonic.btr, ModRM.FromNnn(6))),
				(new ExtendedOpCode(Mnemonic.btc, ModRM.FromNnn(7)))  });
            group8_1.OperandTypesByOpCode[0x0fba] = new OperandType[] { OperandType.Ex, OperandType.Ib };

            // Three entries use FromNnn 6 and differ only in the prefix argument:
            // OperandSizeOverride for vmclear, Repe for vmxon and none for vmptrld. The
            // prefix-qualified entries are listed before the plain one.
            var group9 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.cmpxch8b, ModRM.FromNnn(1))),
                // Note: No idea if the prefix designates which instruction is which in these next three bits, nor
                // whether the exact form (i.e. the normal index in the array matching the octet) is more insightful.
				(new ExtendedOpCode(Mnemonic.vmclear, ModRM.FromNnn(6), false, false, null, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.vmxon, ModRM.FromNnn(6), false, false, null, Prefixes.Repe)),
				(new ExtendedOpCode(Mnemonic.vmptrld, ModRM.FromNnn(6))),
				(new ExtendedOpCode(Mnemonic.vmptrst, ModRM.FromNnn(7)))  });
            // One Mq default covers all five entries under 0x0fc7.
            group9.OperandTypesByOpCode[0x0fc7] = new OperandType[] { OperandType.Mq };

            // A single mov entry at FromNnn 0. Its two keys differ in size like the ALU groups:
            // 0xc6 takes Eb, Ib and 0xc7 takes Ev, Iz.
            var group11 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.mov, ModRM.FromNnn(0)))  });
            group11.OperandTypesByOpCode[0xc6] = new OperandType[] { OperandType.Eb, OperandType.Ib };
            group11.OperandTypesByOpCode[0xc7] = new OperandType[] { OperandType.Ev, OperandType.Iz };

            // Entries come in pairs with equal FromModRMNnn arguments. The pair member with
            // Prefixes.OperandSizeOverride takes Udq, Ib and the member without a prefix takes Nq,
            // Ib, so the 0x66 prefix selects the wider operand. Each entry passes its own operand
            // list.
            var group12_1 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.psrlw, ModRM.FromModRMNnn(3, 0, 2), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.psrlw, ModRM.FromModRMNnn(3, 0, 2), true, false, new OperandType[]{OperandType.Nq, OperandType.Ib})),
				(new ExtendedOpCode(Mnemonic.psraw, ModRM.FromModRMNnn(3, 0, 4), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.psraw, ModRM.FromModRMNnn(3, 0, 4), true, false, new OperandType[]{OperandType.Nq, OperandType.Ib})),
				(new ExtendedOpCode(Mnemonic.psllw, ModRM.FromModRMNnn(3, 0, 6), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.psllw, ModRM.FromModRMNnn(3, 0, 6), true, false, new OperandType[]{OperandType.Nq, OperandType.Ib}))  });
            // The key's default list is empty because every entry supplies its operands. The same
            // holds for 0x0f72 and 0x0f73 below.
            group12_1.OperandTypesByOpCode[0x0f71] = new OperandType[] { };

            // Same pair layout as group12_1 for the doubleword shifts, under key 0x0f72.
            var group13_1 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.psrld, ModRM.FromModRMNnn(3, 0, 2), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.psrld, ModRM.FromModRMNnn(3, 0, 2), true, false, new OperandType[]{OperandType.Nq, OperandType.Ib})),
				(new ExtendedOpCode(Mnemonic.psrad, ModRM.FromModRMNnn(3, 0, 4), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.psrad, ModRM.FromModRMNnn(3, 0, 4), true, false, new OperandType[]{OperandType.Nq, OperandType.Ib})),
				(new ExtendedOpCode(Mnemonic.pslld, ModRM.FromModRMNnn(3, 0, 6), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.pslld, ModRM.FromModRMNnn(3, 0, 6), true, false, new OperandType[]{OperandType.Nq, OperandType.Ib}))  });
            group13_1.OperandTypesByOpCode[0x0f72] = new OperandType[] { };

            // Same layout for key 0x0f73, except that psrldq and pslldq appear only with the
            // operand size prefix and have no Nq partner.
            var group14_1 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
				(new ExtendedOpCode(Mnemonic.psrlq, ModRM.FromModRMNnn(3, 0, 2), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.psrlq, ModRM.FromModRMNnn(3, 0, 2), true, false, new OperandType[]{OperandType.Nq, OperandType.Ib})),
				(new ExtendedOpCode(Mnemonic.psrldq, ModRM.FromModRMNnn(3, 0, 3), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.psllq, ModRM.FromModRMNnn(3, 0, 6), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride)),
				(new ExtendedOpCode(Mnemonic.psllq, ModRM.FromModRMNnn(3, 0, 6), true, false, new OperandType[]{OperandType.Nq, OperandType.Ib})),
				(new ExtendedOpCode(Mnemonic.pslldq, ModRM.FromModRMNnn(3, 0, 7), true, false, new OperandType[]{OperandType.Udq, OperandType.Ib}, Prefixes.OperandSizeOverride))  });
            group14_1.OperandTypesByOpCode[0x0f73] = new OperandType[] { };

            // Entries built from raw bytes come first; each byte has the top two bits set, e.g.
            // 0xc0 = binary 11 000 000 and 0xc8 = 11 001 000. They take the ST and STI operands.
            // The FromNnn 0 to 7 entries that follow carry no list and fall back to the MF32
            // default. The bytes 0xd0 and 0xd8 repeat the mnemonics of FromNnn 2 and 3, fcom and
            // fcomp.
            var esx = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
                (new ExtendedOpCode(Mnemonic.fadd, new ModRM(0xc0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fcom, new ModRM(0xd0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fsub, new ModRM(0xe0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fdiv, new ModRM(0xf0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fmul, new ModRM(0xc8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fcomp, new ModRM(0xd8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fsubr, new ModRM(0xe8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fdivr, new ModRM(0xf8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fadd, ModRM.FromNnn(0))),
                (new ExtendedOpCode(Mnemonic.fmul, ModRM.FromNnn(1))),
                (new ExtendedOpCode(Mnemonic.fcom, ModRM.FromNnn(2))),
                (new ExtendedOpCode(Mnemonic.fcomp, ModRM.FromNnn(3))),
                (new ExtendedOpCode(Mnemonic.fsub, ModRM.FromNnn(4))),
                (new ExtendedOpCode(Mnemonic.fsubr, ModRM.FromNnn(5))),
                (new ExtendedOpCode(Mnemonic.fdiv, ModRM.FromNnn(6))),
                (new ExtendedOpCode(Mnemonic.fdivr, ModRM.FromNnn(7)))
            });
            // The default operand for the memory forms under key 0xd8.
            esx.OperandTypesByOpCode[0xd8] = new OperandType[] { OperandType.MF32 };

            // Most raw-byte entries here pass true for both flags and an empty operand list, e.g.
            // fchs at 0xe0 and fcos at 0xff. fld at 0xc0 and fxch at 0xc8 instead take ST and STI
            // with the second flag false. Later FromNnn entries for fldenv, fldcw, fstenv and
            // fstcw pass their own operand lists.
            var esx1 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
                (new ExtendedOpCode(Mnemonic.fld, new ModRM(0xc0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fnop, new ModRM(0xd0), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fchs, new ModRM(0xe0), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fabs, new ModRM(0xe1), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.ftst, new ModRM(0xe4), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fxam, new ModRM(0xe5), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.f2xm1, new ModRM(0xf0), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fyl2x, new ModRM(0xf1), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fptan, new ModRM(0xf2), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fpatan, new ModRM(0xf3), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fxtract, new ModRM(0xf4), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fprem1, new ModRM(0xf5), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fdecstp, new ModRM(0xf6), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fincstp, new ModRM(0xf7), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fxch, new ModRM(0xc8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fld1, new ModRM(0xe8), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fld2t, new ModRM(0xe9), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fld2e, new ModRM(0xea), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fldp1, new ModRM(0xeb), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fldlg2, new ModRM(0xec), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fldln2, new ModRM(0xed), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fldz, new ModRM(0xee), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fprem, new ModRM(0xf8), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fyl2xp1, new ModRM(0xf9), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fsqrt, new ModRM(0xfa), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fsincos, new ModRM(0xfb), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.frndint, new ModRM(0xfc), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fscale, new ModRM(0xfd), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fsin, new ModRM(0xfe), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fcos, new ModRM(0xff), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fld, ModRM.FromNnn(0))),
                (new ExtendedOpCode(Mnemonic.fst, ModRM.FromNnn(2))),
                (new ExtendedOpCode(Mnemonic.fstp, ModRM.FromNnn(3))),
                (new ExtendedOpCode(Mnemonic.fldenv, ModRM.FromNnn(4), false, false, new OperandType[] { OperandType.Ev })),
                (new ExtendedOpCode(Mnemonic.fldcw, ModRM.FromNnn(5), false, false, new OperandType[] { OperandType.Ew })),
                (new ExtendedOpCode(Mnemonic.fstenv, ModRM.FromNnn(6), false, false, new OperandType[] { OperandType.Ev })),
                (new ExtendedOpCode(Mnemonic.fstcw, ModRM.FromNnn(7), false, false, new OperandType[] { OperandType.Ew }))
            });
            // MF32 applies to the FromNnn entries here that pass no list, namely fld, fst and
            // fstp.
            esx1.OperandTypesByOpCode[0xd9] = new OperandType[] { OperandType.MF32 };

            // Conditional moves and fucompp as raw-byte entries, then the integer arithmetic
            // mnemonics fiadd to fidivr at FromNnn 0 to 7.
            var esx2 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
                (new ExtendedOpCode(Mnemonic.fcmovb, new ModRM(0xc0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fcmovbe, new ModRM(0xd0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fcmove, new ModRM(0xc8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fcmovu, new ModRM(0xd8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fucompp, new ModRM(0xe9), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fiadd, ModRM.FromNnn(0))),
                (new ExtendedOpCode(Mnemonic.fimul, ModRM.FromNnn(1))),
                (new ExtendedOpCode(Mnemonic.ficom, ModRM.FromNnn(2))),
                (new ExtendedOpCode(Mnemonic.ficomp, ModRM.FromNnn(3))),
                (new ExtendedOpCode(Mnemonic.fisub, ModRM.FromNnn(4))),
                (new ExtendedOpCode(Mnemonic.fisubr, ModRM.FromNnn(5))),
                (new ExtendedOpCode(Mnemonic.fidiv, ModRM.FromNnn(6))),
                (new ExtendedOpCode(Mnemonic.fidivr, ModRM.FromNnn(7)))
            });
            // MI32 is the default for the integer memory forms under 0xda.
            esx2.OperandTypesByOpCode[0xda] = new OperandType[] { OperandType.MI32 };

            // Mixes raw bytes such as 0xe2 fclex and 0xe3 finit with FromNnn entries. fld at
            // FromNnn 5 and fstp at FromNnn 7 override the MI32 default with MF80.
            var esx3 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
                (new ExtendedOpCode(Mnemonic.fcmovnb, new ModRM(0xc0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fcmovnbe, new ModRM(0xd0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fclex, new ModRM(0xe2), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.finit, new ModRM(0xe3), true, true, new OperandType[] { })),
                (new ExtendedOpCode(Mnemonic.fcomi, new ModRM(0xf0), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fcmovne, new ModRM(0xc8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fcmovnu, new ModRM(0xd8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fucomi, new ModRM(0xe8), true, false, new OperandType[] { OperandType.ST, OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fild, ModRM.FromNnn(0))),
                (new ExtendedOpCode(Mnemonic.fisttp, ModRM.FromNnn(1))),
                (new ExtendedOpCode(Mnemonic.fist, ModRM.FromNnn(2))),
                (new ExtendedOpCode(Mnemonic.fistp, ModRM.FromNnn(3))),
                (new ExtendedOpCode(Mnemonic.fld, ModRM.FromNnn(5), false, false, new OperandType[] { OperandType.MF80 })),
                (new ExtendedOpCode(Mnemonic.fstp, ModRM.FromNnn(7), false, false, new OperandType[] { OperandType.MF80 }))
            });
            // MI32 applies to fild, fisttp, fist and fistp, which pass no list of their own.
            esx3.OperandTypesByOpCode[0xdb] = new OperandType[] { OperandType.MI32 };

            // Same mnemonic slots as esx, but the raw-byte entries list STI before ST. Between the
            // two groups, fsub and fsubr swap bytes, as do fdiv and fdivr: esx puts fsub at 0xe0
            // and fsubr at 0xe8, this group the reverse.
            var esx4 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
                (new ExtendedOpCode(Mnemonic.fadd, new ModRM(0xc0), true, false, new OperandType[] { OperandType.STI, OperandType.ST })),
                (new ExtendedOpCode(Mnemonic.fcom, new ModRM(0xd0), true, false, new OperandType[] { OperandType.STI, OperandType.ST })),
                (new ExtendedOpCode(Mnemonic.fsubr, new ModRM(0xe0), true, false, new OperandType[] { OperandType.STI, OperandType.ST })),
                (new ExtendedOpCode(Mnemonic.fdivr, new ModRM(0xf0), true, false, new OperandType[] { OperandType.STI, OperandType.ST })),
                (new ExtendedOpCode(Mnemonic.fmul, new ModRM(0xc8), true, false, new OperandType[] { OperandType.STI, OperandType.ST })),
                (new ExtendedOpCode(Mnemonic.fcomp, new ModRM(0xd8), true, false, new OperandType[] { OperandType.STI, OperandType.ST })),
                (new ExtendedOpCode(Mnemonic.fsub, new ModRM(0xe8), true, false, new OperandType[] { OperandType.STI, OperandType.ST })),
                (new ExtendedOpCode(Mnemonic.fdiv, new ModRM(0xf8), true, false, new OperandType[] { OperandType.STI, OperandType.ST })),
                (new ExtendedOpCode(Mnemonic.fadd, ModRM.FromNnn(0))),
                (new ExtendedOpCode(Mnemonic.fmul, ModRM.FromNnn(1))),
                (new ExtendedOpCode(Mnemonic.fcom, ModRM.FromNnn(2))),
                (new ExtendedOpCode(Mnemonic.fcomp, ModRM.FromNnn(3))),
                (new ExtendedOpCode(Mnemonic.fsub, ModRM.FromNnn(4))),
                (new ExtendedOpCode(Mnemonic.fsubr, ModRM.FromNnn(5))),
                (new ExtendedOpCode(Mnemonic.fdiv, ModRM.FromNnn(6))),
                (new ExtendedOpCode(Mnemonic.fdivr, ModRM.FromNnn(7)))
            });
            // An Mq default replaces the MF32 of esx for the memory forms under 0xdc.
            esx4.OperandTypesByOpCode[0xdc] = new OperandType[] { OperandType.Mq };

            // Register forms take STI alone except fucom, which takes STI and ST. fisttp, frstor,
            // fsave and fstsw override the default with their own lists: MI64, M94 and Ew.
            var esx5 = new ExtendedOpCodeGroup(new ExtendedOpCode[] {
                (new ExtendedOpCode(Mnemonic.ffree, new ModRM(0xc0), true, false, new OperandType[] { OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fst, new ModRM(0xd0), true, false, new OperandType[] { OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fucom, new ModRM(0xe0), true, false, new OperandType[] { OperandType.STI, OperandType.ST })),
                (new ExtendedOpCode(Mnemonic.fstp, new ModRM(0xd8), true, false, new OperandType[] { OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fucomp, new ModRM(0xe8), true, false, new OperandType[] { OperandType.STI })),
                (new ExtendedOpCode(Mnemonic.fld, ModRM.FromNnn(0))),
                (new ExtendedOpCode(Mnemonic.fisttp, ModRM.FromNnn(1), false, false, new OperandType[] { OperandType.MI64 })),
                (new ExtendedOpCode(Mnemonic.fst, ModRM.FromNnn(2))),
                (new ExtendedOpCode(Mnemonic.fstp, ModRM.FromNnn(3))),
                (new ExtendedOpCode(Mnemonic.frstor, ModRM.FromNnn(4), false, false, new OperandType[] { OperandType.M94 })),
                (new ExtendedOpCode(Mnemonic.fsave, ModRM.FromNnn(6), false, false, new OperandType[] { OperandType.M94 })),
                (new ExtendedOpCode(Mnemonic.fstsw, ModRM.FromNnn(7), false, false, new OperandType[] { OperandType.Ew }))
            });
            // Mq default for fld, fst and fstp, the 0xdd memory entries that pass no list.
            esx5.OperandTypesByOpCode[0xdd] = new OperandType[] { OperandType.Mq };

            // This order is the search order. group3 precedes group4, group6 precedes group7 and
            // group7_2 precedes group7_1, so each shared key is tried in that order. A group
            // appended by an override that calls this method lands after all of these.
            groups.AddRange(new ExtendedOpCodeGroup[] { group1, group1A, group2, group3, group4, group5, group6, group7, group8, group7_2, group7_1, group8_1, group9, group11, group12_1, group13_1, group14_1, esx, esx1, esx2, esx3, esx4, esx5 });
        }
        /// <summary>
        /// True if any group has opCode as a key in OperandTypesByOpCode. 0xf6 is true through
        /// group3, and 0x90 is false. A two-byte key must include the escape byte: 0x0fba is true,
        /// 0xba alone is false.
        /// </summary>
        public bool IsExtendedOpCode(int opCode)
        {
            foreach (var group in _extendedGroups)
                if (group.OperandTypesByOpCode.ContainsKey(opCode))
                    return true;
            return false;
        }
        /// <summary>
        /// Returns GetOpCode from the first group, in list order, whose HasOpCodeExtensionPair
        /// accepts the value, ModRM and prefixes. Later groups with the same key are not consulted
        /// once one matches. With no match the result has the same shape as the miss in
        /// GetMatchingOpCode: the requested value, length 0, Normal form and Mnemonic.Unknown.
        /// </summary>
        public OpCode GetExtendedOpCode(int value, ModRM modRM, Prefixes prefixes)
        {
            foreach (var group in _extendedGroups)
                if (group.HasOpCodeExtensionPair(value, modRM, prefixes))
                    return group.GetOpCode(value, modRM, prefixes);
            var unknown = new OpCode(value, 0, OpCodeForm.Normal, Mnemonic.Unknown);
            return unknown;
        }
        /// <summary>
        /// Each prefix byte maps to its flags; the two bytes that are both a segment override and a
        /// branch hint get both flags.
        /// </summary>
        protected virtual void DefinePrefixes(IDictionary<int, Prefixes> prefixTable)
        {
            // The plain assignments must run before the |= lines below: = replaces whatever a key
            // holds, so a segment assignment placed after them would erase the hint flag from the
            // shared entry.
            prefixTable[Lock] = Prefixes.Lock;
            prefixTable[Repne] = Prefixes.Repne;
            prefixTable[Repe] = Prefixes.Repe;
            prefixTable[CsSegmentOverride] = Prefixes.CsSegmentOverride;
            prefixTable[SsSegmentOverride] = Prefixes.SsSegmentOverride;
            prefixTable[DsSegmentOverride] = Prefixes.DsSegmentOverride;
            prefixTable[EsSegmentOverride] = Prefixes.EsSegmentOverride;
            prefixTable[FsSegmentOverride] = Prefixes.FsSegmentOverride;
            prefixTable[GsSegmentOverride] = Prefixes.GsSegmentOverride;
            // The compound assignment first reads the entry through the indexer, which throws
            // KeyNotFoundException if the key is absent. It therefore relies on CsSegmentOverride
            // having written key 0x2e above and on the two constants being equal.
            prefixTable[BranchNotTaken] |= Prefixes.BranchNotTakenHint;
            // BranchNotTaken shares the byte 0x2e with CsSegmentOverride, and which one the byte
            // means depends on the instruction it precedes (a hint only before a conditional jump),
            // so the entry written above keeps its segment flag and gains the hint flag.
            prefixTable[BranchTaken] |= Prefixes.BranchTakenHint;
            // BranchTaken shares the byte 0x3e with DsSegmentOverride in the same way. The table
            // keeps thirteen assignments but only eleven distinct keys.
            prefixTable[OperandSizeOverride] = Prefixes.OperandSizeOverride;
            prefixTable[AddressSizeOverride] = Prefixes.AddressSizeOverride;
        }

        /// <summary>
        /// The parameter is an int, so any value that is not a key, including a negative number or
        /// one above 0xff, just returns false without throwing.
        /// </summary>
        public bool IsPrefix(int n)
        {
            // Eleven distinct bytes are keys here: 0xf0, 0xf2, 0xf3, the six segment bytes, 0x66
            // and 0x67 (and the REX bytes in 64-bit mode). The two branch hint constants reuse
            // segment bytes and add no keys of their own.
            return _prefixTable.ContainsKey(n);
        }

        /// <summary>
        /// For example 0x66 yields Prefixes.OperandSizeOverride alone and 0xf0 yields
        /// Prefixes.Lock, each exactly as DefinePrefixes stored it.
        /// </summary>
        public Prefixes GetPrefixCode(int n)
        {
            // The indexer throws KeyNotFoundException for a byte that is not in the table, so
            // callers check IsPrefix first. For 0x2e and 0x3e the result holds both the segment
            // flag and the branch hint flag.
            return _prefixTable[n];
        }
    }
}
