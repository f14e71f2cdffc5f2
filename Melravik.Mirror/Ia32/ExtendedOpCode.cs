namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// One member of an <see cref="ExtendedOpCodeGroup"/>: the mnemonic that the ModRM reg field
    /// (and, when flagged, mod and rm) and any mandatory prefixes select.
    /// </summary>
    public struct ExtendedOpCode
    {
        public ExtendedOpCode(Mnemonic mnemonic, ModRM modRM, bool hasMod = false, bool hasRM = false,
            OperandType[] operandTypes = null, Prefixes mandatoryPrefixes = Prefixes.None)
            : this()
        {
            this.Mnemonic = mnemonic;
            this.ModRM = modRM;
            this.HasMod = hasMod;
            this.HasRM = hasRM;
            this.OperandTypes = operandTypes;
            this.MandatoryPrefixes = mandatoryPrefixes;
        }

        public Mnemonic Mnemonic { get; private set; }

        public ModRM ModRM { get; private set; }

        /// <summary>
        /// True when the entry matches only the mod field of its ModRM.
        /// </summary>
        public bool HasMod { get; private set; }

        /// <summary>
        /// True when the entry matches only the rm field of its ModRM.
        /// </summary>
        public bool HasRM { get; private set; }

        /// <summary>
        /// The entry's own operand kinds, or null for the group's.
        /// </summary>
        public OperandType[] OperandTypes { get; private set; }

        public Prefixes MandatoryPrefixes { get; private set; }
    }
}
