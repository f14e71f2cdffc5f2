using System.Reflection;

namespace Melravik.Lexical.Grammar
{
    /// <summary>
    /// Describes what methods in a RuleReferenceBinding for the parameters bind to.
    /// </summary>
    public class MethodCallBinding
    {
        #region Construction

        /// <summary>
        /// Creates a new MethodCallBinding instance.
        /// </summary>
        /// <param name="method">The method to bind.</param>
        /// <param name="parameters">The parameters to the method.</param>
        public MethodCallBinding(MethodBase method, MethodParameterBinding[] parameters)
        {
            // Both arguments are required; the array is stored as given, so later changes by the
            // caller show through ParameterBindings.
            ArgumentValidation.CheckNullArgument("method", method);
            ArgumentValidation.CheckNullArgument("parameters", parameters);

            Method = method;
            // Presumably one entry is expected per parameter of Method, but the lengths are not
            // checked against each other here.
            ParameterBindings = parameters;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the method to call for this binding.
        /// </summary>
        public MethodBase Method { get; private set; }

        /// <summary>
        /// Gets the parameters of the call.
        /// </summary>
        public MethodParameterBinding[] ParameterBindings { get; private set; }

        #endregion
    }
}
