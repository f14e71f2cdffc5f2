using System;
using System.Reflection;

namespace Melravik
{
    /// <summary>
    /// Represents a user-defined conversion operator (op_Implicit or op_Explicit) from one type to
    /// another.
    /// </summary>
    public class Conversion
    {
        /// <summary>
        /// Initializes a new instance of the Conversion type.
        /// </summary>
        /// <param name="method">The static conversion operator method, with one parameter.</param>
        public Conversion(MethodInfo method)
        {
            if (method == null) throw new ArgumentNullException("method");

            Method = method;
            SourceType = method.GetParameters()[0].ParameterType;
            TargetType = method.ReturnType;
        }

        /// <summary>
        /// Gets the type the conversion converts from.
        /// </summary>
        public Type SourceType { get; private set; }

        /// <summary>
        /// Gets the type the conversion converts to.
        /// </summary>
        public Type TargetType { get; private set; }

        /// <summary>
        /// Gets the operator method; compiled code calls it directly.
        /// </summary>
        public MethodInfo Method { get; private set; }

        /// <summary>
        /// Converts the value by invoking the operator method.
        /// </summary>
        /// <param name="value">A value of the source type.</param>
        /// <returns>The converted value.</returns>
        public object Convert(object value)
        {
            return Method.Invoke(null, new object[] { value });
        }
    }
}
