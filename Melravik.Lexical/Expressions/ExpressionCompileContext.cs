using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The context of an expression compilation: the generator the CIL goes to and the locals
    /// lent to the expressions.
    /// </summary>
    public class ExpressionCompileContext : ExpressionExecutorContext<Type>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ILGenerator _ilGenerator;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type _instanceType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<Type, Variable> _tempVariables;

        /// <summary>
        /// Initializes a new <see cref="ExpressionCompileContext" /> instance.
        /// </summary>
        /// <param name="compiler">The object responsible for compiling the expression.</param>
        /// <param name="ilGenerator">The object into which IL instructions are emitted.</param>
        /// <param name="instanceType">The type of the first parameter of the method, or null.</param>
        /// <param name="scope">The scope in which variable references are resolved.</param>
        public ExpressionCompileContext(ExpressionCompiler compiler, ILGenerator ilGenerator, Type instanceType, IScope scope)
            : base(compiler, scope)
        {
            ArgumentValidation.CheckNullArgument("ilGenerator", ilGenerator);

            ILGenerator = ilGenerator;
            InstanceType = instanceType;
            _tempVariables = new Dictionary<Type, Variable>();
        }

        /// <summary>
        /// Gets the object into which IL instructions are emitted.
        /// </summary>
        public ILGenerator ILGenerator
        {
            get => _ilGenerator;
            private set => _ilGenerator = value;
        }

        /// <summary>
        /// Gets the type of the first parameter of the method.
        /// </summary>
        public Type InstanceType
        {
            get => _instanceType;
            private set => _instanceType = value;
        }

        /// <summary>
        /// Gets a local of the type for short-lived use, such as building a value type in place.
        /// The same type always gives the same local, so the code that fills it and the code that
        /// loads it afterwards meet.
        /// </summary>
        public Variable GetTempVariable(Type type)
        {
            Variable variable;

            if (!_tempVariables.TryGetValue(type, out variable))
            {
                variable = new LocalVariable("$temp" + _tempVariables.Count, ILGenerator.DeclareLocal(type));
                _tempVariables.Add(type, variable);
            }

            return variable;
        }
    }
}
