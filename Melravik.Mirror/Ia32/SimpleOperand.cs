/*
 * Declares an operand class whose constructor just passes its size to the base Operand.
 */
namespace Melravik.Mirror.Ia32
{
    public class SimpleOperand : Operand
    {
        /// <summary>
        /// Protected, so instances come only from derived classes.
        /// </summary>
        protected SimpleOperand(OperandSize size)
            : base(size)
        {
        }
    }
}
