using System.Text;

namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// Memory at a base plus a scaled index plus a displacement, such as [eax+ecx*4+0x10].
    /// </summary>
    public class IndexedOperand : MemoryOperand
    {
        public IndexedOperand(OperandSize size, Register segment, Operand baseOperand, Register indexOperand, int scale, long displacement)
            : base(size, segment, baseOperand, displacement)
        {
            this.IndexOperand = indexOperand;
            this.Scale = scale;
        }

        public Register IndexOperand { get; private set; }

        /// <summary>
        /// 1, 2, 4 or 8.
        /// </summary>
        public int Scale { get; private set; }

        protected override void WriteIndex(StringBuilder text)
        {
            if (IndexOperand != null)
                text.Append('+').Append(IndexOperand).Append('*').Append(Scale);
        }
    }
}
