using System.Diagnostics;
using System.Reflection;

namespace Melravik.Lexical.Expressions
{
    public class MethodArgumentVariable : ParameterVariable
    {
        /// <summary>
        /// Gets the <see cref="ParameterInfo"/> object describing the method parameter represented by the current variable.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ParameterInfo Parameter { get; private set; }

        /// <summary>
        /// Unnamed parameters get a synthesized name from their position, e.g. position 2 gives
        /// "?arg2". The null check runs after the base call, so a null parameter fails first with a
        /// NullReferenceException.
        /// </summary>
        public MethodArgumentVariable(ParameterInfo parameter)
            : base(parameter.Name ?? string.Format("?arg{0}", parameter.Position), parameter.ParameterType, parameter.Position)
        {
            ArgumentValidation.CheckNullArgument("parameter", parameter);

            Parameter = parameter;
        }
    }
}
