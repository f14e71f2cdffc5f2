using System.Collections.Generic;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// The state of raising one expression tree lambda to source form: the expressions that stand
    /// for the lambda's parameters, each mapped to the variable reference it is written as.
    /// </summary>
    internal class LinqConversionContext
    {
        public LinqConversionContext(IDictionary<Expression, Expression> parameterVariables)
        {
            this.ParameterVariables = parameterVariables;
        }

        public IDictionary<Expression, Expression> ParameterVariables { get; private set; }
    }
}
