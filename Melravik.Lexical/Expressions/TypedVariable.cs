using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents a variable with an explicit type.
    /// </summary>
    public abstract class TypedVariable : Variable
    {
        /// <summary>
        /// Initializes a new instance of TypedVariable.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <param name="variableType">The variable type.</param>
        public TypedVariable(String name, Type variableType) : base(name, variableType)
        {
            // The base constructor has already run when this check executes, so the base
            // constructor sees the null type before this exception is thrown.
            ArgumentValidation.CheckNullArgument("variableType", variableType);
        }

        /// <summary>
        /// Gets the object's declared type.
        /// </summary>
        /// <param name="scope">The scope in which the type is evaluated.</param>
        /// <returns>The object's runtime type.</returns>
        public override Type GetDynamicType(IScope scope)
        {
            // The declared type is returned regardless of scope, so values held in the variable
            // never change the reported type.
            return StaticVariableType;
        }
    }
}
