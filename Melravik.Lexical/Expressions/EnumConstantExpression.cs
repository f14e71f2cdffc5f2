using System;
namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// An expression that directly represents an enumerated constant.
	/// </summary>
	public class EnumConstantExpression
    : ConstantExpression
	{
		#region Properties

		/// <summary>
		/// The expression that evaluates to the numeric form of the constant represented by this expression.
		/// </summary>
		/// <value>The expression that evaluates to the numeric form of the constant represented by this expression.</value>
		public ConstantExpression ValueExpression { get; private set; }

		/// <summary>
		/// The type of the enumeration containing the constant represented by this expression.
		/// </summary>
		/// <value>The type of the enumeration containing the constant represented by this expression.</value>
		public Type EnumType { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumConstantExpression" /> class.
		/// </summary>
		/// <param name="value">The expression representing the enumerated constant's value.</param>
		/// <param name="enumType">The type of the constant represented by this expression.</param>
		/// <exception cref="ArgumentNullException"><c>value == null</c>, or <c>enumType == null</c>.</exception>
		public EnumConstantExpression(ConstantExpression value, Type enumType)
		{
			if (value == null)
				throw new ArgumentNullException ("value");

			if (enumType == null)
				throw new ArgumentNullException ("enumType");

			// The enumeration type is only stored; evaluating, compiling and coercing all go to
			// the value expression.
			ValueExpression = value;
			EnumType = enumType;
		}

		#endregion Constructors

		#region Methods

		public override Melravik.Lexical.Expressions.ExpressionResult Evaluate(ExpressionEvaluateContext context)
		{
			// The result carries the underlying numeric value rather than a value of the
			// enumeration type.
			return ValueExpression.Evaluate(context);
		}

		/// <summary>
		/// Gets the value represented by this expression.
		/// </summary>
		/// <value>The value represented by this expression.</value>
		public override object Value
		{
			get
			{
				return ValueExpression.Value;
			}
		}

		public override Type Compile(ExpressionCompileContext context)
		{
			// The type returned is the one the numeric expression compiles to, not EnumType.
			return ValueExpression.Compile(context);
		}

		public override Expression CoerceTo(Type targetType)
		{
			// The coerced expression is the numeric value's, so the enumeration wrapper is
			// dropped.
			return ValueExpression.CoerceTo(targetType);
		}

		#endregion
	}
}
