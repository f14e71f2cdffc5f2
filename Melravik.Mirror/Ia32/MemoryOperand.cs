using System.Text;

namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Base of the operands that name memory: a base (a register, or an absolute address as an
    /// immediate) plus a displacement, in a segment.
    /// </summary>
    public abstract class MemoryOperand : Operand
    {
        protected MemoryOperand(OperandSize size, Register segment, Operand baseOperand, long displacement)
            : base(size)
        {
            this.Segment = segment;
            this.BaseOperand = baseOperand;
            this.Displacement = displacement;
        }

        /// <summary>
        /// The segment named by an override prefix, or null for the default segment.
        /// </summary>
        public Register Segment { get; private set; }

        /// <summary>
        /// A <see cref="Register"/>, or an <see cref="ImmediateOperand"/> holding an absolute address.
        /// </summary>
        public Operand BaseOperand { get; private set; }

        public long Displacement { get; private set; }

        /// <summary>
        /// Writes what comes between the base and the displacement inside the brackets.
        /// </summary>
        protected virtual void WriteIndex(StringBuilder text)
        {
        }

        /// <summary>
        /// The address as Intel syntax writes it inside the brackets.
        /// </summary>
        private void WriteAddress(StringBuilder text)
        {
            text.Append(BaseOperand);
            WriteIndex(text);
            if (Displacement > 0)
                text.Append("+0x").Append(Displacement.ToString("X"));
            else if (Displacement < 0)
                text.Append("-0x").Append((-Displacement).ToString("X"));
        }

        /// <summary>
        /// Intel syntax, such as "dword ptr [ebp+0x8]".
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            var sizeName = GetSizeName(Size);
            if (sizeName != null)
                text.Append(sizeName).Append(" ptr ");
            if (Segment != null)
                text.Append(Segment).Append(':');
            text.Append('[');
            WriteAddress(text);
            return text.Append(']').ToString();
        }

        private static string GetSizeName(OperandSize size)
        {
            switch ((int)size)
            {
                case 1: return "byte";
                case 2: return "word";
                case 4: return "dword";
                case 6: return "fword";
                case 8: return "qword";
                case 10: return "tbyte";
                case 16: return "xmmword";
                default: return null;
            }
        }
    }
}
