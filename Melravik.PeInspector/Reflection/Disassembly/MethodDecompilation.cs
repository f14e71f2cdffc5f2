using System.Collections.Generic;
using System.Reflection;
using Melravik.Lexical.Coding;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// The result of decompiling one method's MSIL: its statements, the IL range of each
    /// statement, code metrics and, for a constructor, the base or this constructor call.
    /// <see cref="MsilDecompiler"/> produces it and the code document builders read it.
    /// </summary>
    internal partial class MethodDecompilation
    {
        public MethodDecompilation(MethodBase method, IList<Statement> statements, IDictionary<Statement, MsilFrameInfo> frameInfo, IDictionary<string, object> metrics, IList<LocalVariable> localVariables, IList<MethodArgumentVariable> parameterVariables)
        {
            this.Method = method;
            this.Statements = statements;
            this.FrameInfo = frameInfo;
            this.Metrics = metrics;
            this.LocalVariables = localVariables;
            this.ParameterVariables = parameterVariables;
        }

        public MethodBase Method { get; private set; }

        /// <summary>
        /// The method body's statements, without the constructor call of a constructor.
        /// </summary>
        public IList<Statement> Statements { get; private set; }

        /// <summary>
        /// The IL range of each statement the decompiler recorded.
        /// </summary>
        public IDictionary<Statement, MsilFrameInfo> FrameInfo { get; private set; }

        /// <summary>
        /// Code metrics of the method by their display names, in display order.
        /// </summary>
        public IDictionary<string, object> Metrics { get; private set; }

        public IList<LocalVariable> LocalVariables { get; private set; }

        public IList<MethodArgumentVariable> ParameterVariables { get; private set; }

        /// <summary>
        /// For a constructor, the base or this constructor it calls; otherwise null.
        /// </summary>
        public ConstructorInfo Constructor { get; internal set; }

        public IList<Expression> ConstructorArguments { get; internal set; }

        /// <summary>
        /// True for a value type's constructor that starts by clearing the instance (initobj on
        /// this) instead of calling a constructor.
        /// </summary>
        public bool InitializesObject { get; internal set; }
    }
}
