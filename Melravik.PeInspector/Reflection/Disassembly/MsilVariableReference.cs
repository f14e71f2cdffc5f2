using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// An instruction that loads, stores or takes the address of a local variable or an argument;
    /// the flow analyzers decide from these where each local is declared.
    /// </summary>
    internal class MsilVariableReference
    {
        public MsilVariableReference(Variable variable, int offset, MsilVariableReferenceType type)
        {
            this.Variable = variable;
            this.Offset = offset;
            this.Type = type;
        }

        public Variable Variable { get; private set; }

        /// <summary>
        /// The offset of the referencing instruction.
        /// </summary>
        public int Offset { get; private set; }

        public MsilVariableReferenceType Type { get; private set; }
    }
}
