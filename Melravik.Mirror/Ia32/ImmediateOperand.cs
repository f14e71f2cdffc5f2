namespace Melravik.Mirror.Ia32
{
    /// <summary>
    /// A constant operand. Two immediates are equal when both size and value are.
    /// </summary>
    public class ImmediateOperand : Operand
    {
        public ImmediateOperand(OperandSize size, long value)
            : base(size)
        {
            this.Value = value;
        }

        public long Value { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is ImmediateOperand other && other.Size == Size && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode() ^ (int)Size;
        }

        public override string ToString()
        {
            return "0x" + Value.ToString("X");
        }
    }
}
