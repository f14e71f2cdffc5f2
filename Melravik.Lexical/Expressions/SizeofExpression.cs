using System;
using System.Diagnostics;
using Melravik.Lexical.Coding;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The expression evaluates to the int size of the referenced type.
    /// </summary>
    public class SizeofExpression : Expression
    {
        /// <summary>
        /// Gets the type reference used by the expression.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TypeReference Type { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SizeofExpression"/> class.
        /// </summary>
        /// <param name="type">The type reference to the type deferred by the expression.</param>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> is null.</exception>
        public SizeofExpression(TypeReference type)
        {
            if (type == null) throw new ArgumentNullException("type");

            Type = type;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var operation = obj as SizeofExpression;

            if (operation == null) return false;

            // Equality and the hash code both rely only on the type reference, keeping them
            // consistent for use as dictionary keys.
            var isEqual = operation.Type.Equals(Type);

            return isEqual;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("sizeof({0})", Type);
        }

        /// <summary>
        /// Executes the expression within the specified context.
        /// </summary>
        /// <param name="context">A context object.</param>
        /// <returns>
        /// A result of the operation.
        /// </returns>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            // In type-only mode the type reference is never resolved, so unresolved types do not
            // fail here.
            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(typeof(int), null);

            var type = Type.Resolve(context.Scope);
            // Evaluation uses the IL sizeof opcode, as Compile does, so both give the managed size.
            var size = GetManagedSize(type);

            return new ExpressionResult(typeof(int), size);
        }

        /// <summary>
        /// Compiles the expression bytecode within the specified context.
        /// </summary>
        /// <param name="context">The context object.</param>
        /// <returns>
        /// A .NET type that represents the type of the resulting expression.
        /// </returns>
        public override Type Compile(ExpressionCompileContext context)
        {
            var type = Type.Resolve(context.Scope);

            context.ILGenerator.Emit(System.Reflection.Emit.OpCodes.Sizeof, type);

            return typeof(int);
        }

        private static int GetManagedSize(System.Type type)
        {
            var method = new System.Reflection.Emit.DynamicMethod("SizeOf", typeof(int), new System.Type[0], typeof(SizeofExpression).Module, true);
            var il = method.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Sizeof, type);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            return (int)method.Invoke(null, null);
        }
    }
}
