using System;
using System.Diagnostics;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// Represents a constant value expression of the Boolean (<see cref="Boolean"/>) type.
	/// </summary>
	public class BooleanConstantExpression : ConstantExpression<bool>
	{
        /// <summary>
        /// Gets or sets a boolean constant expression for the boolean value <c>true</c>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static BooleanConstantExpression _trueExpression;

        /// <summary>
        /// Gets or sets a boolean constant expression for the boolean value <c>false</c>.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static BooleanConstantExpression _falseExpression;

        /// <summary>
        /// Initializes static members of the <see cref="BooleanConstantExpression"/> class.
        /// </summary>
        static BooleanConstantExpression()
        {
            // Both singletons are built once here so that FromBool, Parse and Negate always hand
            // out one of these two shared instances instead of allocating.
            True = new BooleanConstantExpression(true);
            False = new BooleanConstantExpression(false);
        }

        #region Performance Optimizations

        /// <summary>
        /// Gets a boolean constant expression for the boolean value <c>true</c>.
        /// </summary>
        public static BooleanConstantExpression True
        {
            get => _trueExpression;
            private set => _trueExpression = value;
        }

        /// <summary>
        /// Gets a boolean constant expression for the boolean value <c>false</c>.
        /// </summary>
        public static BooleanConstantExpression False
        {
            get => _falseExpression;
            private set => _falseExpression = value;
        }

        /// <summary>
        /// Gets an instance of this expression.
        /// </summary>
        /// <returns>A boolean constant corresponding to the value.</returns>
        public static BooleanConstantExpression FromBool(bool b)
        {
            // Returns a shared instance, so callers must not rely on reference identity to tell
            // separately parsed constants apart.
            return b ? True : False;
        }

        /// <summary>
        /// Parses the text as a boolean value.
        /// </summary>
        /// <param name="text">The text to parse.</param>
        /// <returns>A boolean constant corresponding to the value.</returns>
        public static BooleanConstantExpression Parse(string text)
        {
            // bool.Parse accepts only "True" or "False" in any letter case, with surrounding
            // whitespace; other text throws FormatException and null throws ArgumentNullException.
            var value = bool.Parse(text);
            return FromBool(value);
        }
        #endregion

        /// <summary>
        /// Initializes a new <see cref="BooleanConstantExpression" /> with the specified value.
        /// </summary>
        /// <param name="value">The value for this expression.</param>
        private BooleanConstantExpression(bool value)
            : base(value)
        { }

        /// <summary>
        /// Produces an expression representing the logical negation of the value.
        /// </summary>
        /// <returns>The negated expression.</returns>
        public override Expression Negate()
        {
            // Negation folds the constant at build time instead of emitting a runtime not.
            return FromBool(!TypedValue);
        }

        /// <summary> 
        /// Produces CIL for the evaluation of this expression. 
        /// </summary> 
        /// <returns> 
        /// The type of the value the CIL will return.  
        /// </returns> 
        public override Type Compile(ExpressionCompileContext context)
		{
			// CIL has no boolean literal; a bool on the evaluation stack is the int32 0 or 1.
			context.ILGenerator.Emit(TypedValue ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0);

			return typeof(bool);
		}
	}
}
