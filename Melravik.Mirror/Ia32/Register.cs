namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// A register operand. <see cref="Registers"/> holds the one instance of each register.
    /// </summary>
    public class Register : Operand
    {
        internal Register(string name, int number, RegisterType type, OperandSize size)
            : base(size)
        {
            this.Name = name;
            this.Number = number;
            this.Type = type;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The register's number in instruction encodings, 0 to 15.
        /// </summary>
        public int Number { get; private set; }

        public RegisterType Type { get; private set; }

        /// <summary>
        /// Returns the register with the given number, of the given width for general-purpose
        /// registers (other kinds have one width), or null when there is no such register.
        /// </summary>
        public static Register Get(int id, int bits, RegisterType type)
        {
            Register[] registers;
            switch (type)
            {
                case RegisterType.GeneralPurpose:
                    switch (bits)
                    {
                        case 8: registers = Registers.byteRegisters; break;
                        case 16: registers = Registers.wordRegisters; break;
                        case 32: registers = Registers.dwordRegisters; break;
                        case 64: registers = Registers.qwordRegisters; break;
                        default: return null;
                    }
                    break;
                case RegisterType.Segment: registers = Registers.segmentRegisters; break;
                case RegisterType.Mmx: registers = Registers.mmxRegisters; break;
                case RegisterType.Simd: registers = Registers.simdRegisters; break;
                case RegisterType.Fpu: registers = Registers.fpuRegisters; break;
                case RegisterType.Control: registers = Registers.controlRegisters; break;
                case RegisterType.Debug: registers = Registers.debugRegisters; break;
                default: return null;
            }

            return id >= 0 && id < registers.Length ? registers[id] : null;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
