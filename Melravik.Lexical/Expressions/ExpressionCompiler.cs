using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// Compiles expressions to CIL instructions.
	/// </summary>
	public class ExpressionCompiler : ExpressionExecutor<Type, ExpressionCompileContext>
	{
        /// <summary>
        /// Gets or sets the object into which IL instructions can be emitted.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ILGenerator _ilGenerator;

        /// <summary>
        /// Gets or sets the type of the first parameter of the method.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type _instanceType;

        /// <summary>
        /// An overrideable type-to-opcode translation table for unary operations.
        /// </summary>
        private Dictionary<ExpressionOperator, OpCode> _unaryOperationTable;

        /// <summary>
        /// An overrideable type-to-delegate translation table for operations on two expressions.
        /// </summary>
        private Dictionary<ExpressionOperator, Func<Expression, Type>> _binaryOperationTable;

        /// <summary>
		/// Initializes a new <see cref="ExpressionCompiler" /> instance.
		/// </summary>
		public ExpressionCompiler(ILGenerator ilGenerator, Type instanceType, IScope scope, Type[] operatorImplementations = null)
			: base("Compile", scope, operatorImplementations)
		{
			// The instance type may be null, for example for a static method with no instance
			// parameter; only the generator is required.
			if (ilGenerator == null) {
				throw new ArgumentNullException("ilGenerator");
			}

			ILGenerator = ilGenerator;
			InstanceType = instanceType;
		}

        /// <summary>
		/// The type of the first parameter of the method.
		/// </summary>
		public Type InstanceType
        {
            get => _instanceType;
            private set => _instanceType = value;
        }

        /// <summary>
		/// Gets or sets the object into which IL instructions can be emitted.
		/// </summary>
		public ILGenerator ILGenerator
        {
            get => _ilGenerator;
            private set => _ilGenerator = value;
        }

        /// <summary>
        /// Every context shares this compiler's single ILGenerator, so subexpressions emit into the
        /// same instruction stream in call order.
        /// </summary>
        protected override ExpressionCompileContext CreateContextFor(Expression expression)
        {
            // Each expression gets its own context and thus its own dependency list, while the
            // scope is shared.
            var context = new ExpressionCompileContext(this, ILGenerator, InstanceType, Scope);
			return context;
        }

    }
}
