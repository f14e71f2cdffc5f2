using System.Diagnostics;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Represents an operator.
    /// </summary>
    public class ExpressionOperator
    {
        // Commonly used operators
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _promotionOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _negationOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _additionOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _subtractionOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _multiplicationOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _moduloOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _divisionOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _exponentialOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _incrementOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _decrementOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _logicalNotOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _logicalAndOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _logicalOrOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _bitwiseAndOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _bitwiseOrOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _shiftLeftOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _shiftRightOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _bitwiseComplementOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _bitwiseExclusiveOrOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _equalityOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _inequalityOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _greaterThanOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _greaterThanOrEqualToOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _lessThanOperator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static ExpressionOperator _lessThanOrEqualToOperator;

        // Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _symbol;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _methodName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExpressionOperatorValence _valence;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExpressionOperatorBehavior _behavior;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExpressionOperatorCategory _category;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ConstantExpression _identity;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExpressionOperator _inverseOperator;

        /// <summary>
        /// Each standard operator is created once here and exposed through the static properties,
        /// so callers can compare against the shared instances.
        /// </summary>
        static ExpressionOperator()
        {
            // Every identity below is a double constant, whatever operand types the operator is
            // later applied to.
            var zero = ConstantExpression.ZeroDouble;
            var one = ConstantExpression.OneDouble;

            // Promotion and Negation share their symbols with Addition and Subtraction, so the
            // symbol alone cannot tell unary from binary; valence or method name must be used.
            Promotion = new ExpressionOperator("+", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.UnaryPrefix, ExpressionOperatorBehavior.None, null, null, "op_UnaryPlus");
            Negation = new ExpressionOperator("-", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.UnaryPrefix, ExpressionOperatorBehavior.None, null, null, "op_UnaryNegation");
            LogicalNot = new ExpressionOperator("!", ExpressionOperatorCategory.Logical, ExpressionOperatorValence.UnaryPrefix, ExpressionOperatorBehavior.None, null, null, "op_LogicalNot");

            // Addition is created with no inverse; the pairing is made later, when Subtraction
            // passes Addition to the constructor.
            Addition = new ExpressionOperator("+", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.IsCommutativeAndAssociative, null, zero, "op_Addition");
            // Passing Addition links the pair both ways, so Addition.InverseOperator becomes
            // Subtraction. This only works while Addition has no inverse yet, so it must be
            // constructed first.
            Subtraction = new ExpressionOperator("-", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, Addition, zero, "op_Subtraction");

            // Multiplication has the identity one because 1 * x gives x.
            Multiplication = new ExpressionOperator("*", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.IsCommutativeAndAssociative, null, one, "op_Multiply");
            // Division is paired with Multiplication the same way Subtraction is paired with
            // Addition, so this line must follow the Multiplication line.
            Division = new ExpressionOperator("/", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, Multiplication, one, "op_Division");
            // Modulus carries no identity and Exponential carries one; neither is given an inverse.
            Modulus = new ExpressionOperator("%", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, null, null, "op_Modulus");
            // Exponential uses "^", the same symbol as BitwiseExclusiveOr, so parsing or printing
            // by symbol alone is ambiguous; the method names differ, which keeps Equals apart.
            Exponential = new ExpressionOperator("^", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, null, one, "op_Exponential");
            // Increment and Decrement are unary prefix operators, yet each is still given zero as
            // its identity.
            Increment = new ExpressionOperator("++", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.UnaryPrefix, ExpressionOperatorBehavior.None, null, zero, "op_Increment");
            Decrement = new ExpressionOperator("--", ExpressionOperatorCategory.Arithmetic, ExpressionOperatorValence.UnaryPrefix, ExpressionOperatorBehavior.None, null, zero, "op_Decrement");

            // LogicalAnd is created with no inverse so that LogicalOr can claim it as its partner
            // below.
            LogicalAnd = new ExpressionOperator("&&", ExpressionOperatorCategory.Logical, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.IsCommutativeAndAssociative, null, one, "LogicalAnd");
            // This line also sets LogicalAnd.InverseOperator to LogicalOr.
            LogicalOr = new ExpressionOperator("||", ExpressionOperatorCategory.Logical, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.IsCommutativeAndAssociative, LogicalAnd, zero, "LogicalOr");

            BitwiseAnd = new ExpressionOperator("&", ExpressionOperatorCategory.Bitwise, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.IsCommutativeAndAssociative, null, null, "op_BitwiseAnd");
            BitwiseOr = new ExpressionOperator("|", ExpressionOperatorCategory.Bitwise, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.IsCommutativeAndAssociative, null, zero, "op_BitwiseOr");
            // The shift operators are not commutative and have no inverse; each carries zero as
            // its identity.
            ShiftLeft = new ExpressionOperator("<<", ExpressionOperatorCategory.Bitwise, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, null, zero, "op_LeftShift");
            ShiftRight = new ExpressionOperator(">>", ExpressionOperatorCategory.Bitwise, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, null, zero, "op_RightShift");
            BitwiseComplement = new ExpressionOperator("~", ExpressionOperatorCategory.Bitwise, ExpressionOperatorValence.UnaryPrefix, ExpressionOperatorBehavior.None, null, zero, "op_OnesComplement");
            // BitwiseExclusiveOr gets zero as its identity.
            BitwiseExclusiveOr = new ExpressionOperator("^", ExpressionOperatorCategory.Bitwise, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, null, zero, "op_ExclusiveOr");

            // The comparison operators carry no identity.
            Equality = new ExpressionOperator("==", ExpressionOperatorCategory.Equality, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.IsCommutativeAndAssociative, null, null, "op_Equality");
            // Equality and Inequality become mutual inverses through this call, so Equality must
            // already exist without an inverse.
            Inequality = new ExpressionOperator("!=", ExpressionOperatorCategory.Equality, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.IsCommutativeAndAssociative, Equality, null, "op_Inequality");
            // GreaterThan and GreaterThanOrEqualTo are created first so that LessThanOrEqualTo and
            // LessThan can claim them as inverses.
            GreaterThan = new ExpressionOperator(">", ExpressionOperatorCategory.Relational, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, null, null, "op_GreaterThan");
            GreaterThanOrEqualTo = new ExpressionOperator(">=", ExpressionOperatorCategory.Relational, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, null, null, "op_GreaterThanOrEqual");
            // This pairs LessThan with GreaterThanOrEqualTo in both directions.
            LessThan = new ExpressionOperator("<", ExpressionOperatorCategory.Relational, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, GreaterThanOrEqualTo, null, "op_LessThan");
            // This pairs LessThanOrEqualTo with GreaterThan in both directions, so each comparison
            // is linked to its negation.
            LessThanOrEqualTo = new ExpressionOperator("<=", ExpressionOperatorCategory.Relational, ExpressionOperatorValence.Binary, ExpressionOperatorBehavior.None, GreaterThan, null, "op_LessThanOrEqual");
        }

        /// <summary>
        /// Initializes a new instance of ExpressionOperator.
        /// </summary>
        /// <param name="symbol">The operator symbol as it appears in C#, such as "++".</param>
        /// <param name="category">The category of the operator.</param>
        /// <param name="valence">The valence of the operator.</param>
        /// <param name="behavior">The behavior of the operator.</param>
        /// <param name="inverseOperator">The inverse operator with which this operator can be paired.</param>
        /// <param name="identity">The identity value which, when used as the left operand, returns the right operand.</param>
        /// <param name="methodName">The C# method name to which this operator maps, such as "op_Increment".</param>
        public ExpressionOperator(
            string symbol, 
            ExpressionOperatorCategory category, 
            ExpressionOperatorValence valence, 
            ExpressionOperatorBehavior behavior, 
            ExpressionOperator inverseOperator = null, 
            ConstantExpression identity = null,
            string methodName = null)
        {
            // A null symbol or method name throws here. Method name is required even though its
            // parameter defaults to null, because Equals and GetHashCode depend on it.
            ArgumentValidation.CheckNullArgument("symbol", symbol);
            ArgumentValidation.CheckNullArgument("methodName", methodName);

            this.Symbol = symbol;
            this.Category = category;
            this.MethodName = methodName;
            this.Valence = valence;
            this.Behavior = behavior;
            this.Identity = identity;

            // The pairing happens only if the other operator has no inverse yet. A second operator
            // naming an already paired operator gets no inverse, and the existing link is left
            // unchanged.
            if (inverseOperator != null && inverseOperator.InverseOperator == null)
            {
                this.InverseOperator = inverseOperator;
                // Setting the back link here is what makes the relation symmetric; an operator
                // never gets an inverse from its own constructor unless it names one.
                inverseOperator.InverseOperator = this;
            }
        }

        #region Standard support

        /// <summary>
        /// Returns an equality check.
        /// </summary>
        /// <param name="obj">Another object.</param>
        /// <returns>An equality check.</returns>
        public override bool Equals(object obj)
        {
            // Identity is decided by method name alone. Two instances with different symbols but
            // the same method name are equal, and Exponential and BitwiseExclusiveOr are not equal
            // even though they share "^".
            ExpressionOperator other = obj as ExpressionOperator;
            return other != null && other.MethodName == this.MethodName;
        }

        /// <summary>
        /// Returns a hash code.
        /// </summary>
        /// <returns>An object's hash code.</returns>
        public override int GetHashCode()
        {
            // The hash must stay consistent with Equals, so it also uses only the method name,
            // which the constructor guarantees is non-null.
            return this.MethodName.GetHashCode();
        }

        /// <summary>
        /// Returns the string value of the operator.
        /// </summary>
        /// <returns>The string value of the operator.</returns>
        public override string ToString()
        {
            // The symbol is not unique: "+", "-" and "^" each appear on two operators, so this
            // text cannot be reliably turned back into an operator.
            return this.Symbol;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the promotion operator.
        /// </summary>
        public static ExpressionOperator Promotion
        {
            get { return _promotionOperator; }
            private set { _promotionOperator = value; }
        }

        /// <summary>
        /// Gets the negation operator.
        /// </summary>
        public static ExpressionOperator Negation
        {
            get { return _negationOperator; }
            private set { _negationOperator = value; }
        }
        
        /// <summary>
        /// Gets the addition operator.
        /// </summary>
        public static ExpressionOperator Addition
        {
            get { return _additionOperator; }
            private set { _additionOperator = value; }
        }
        
        /// <summary>
        /// Gets the subtraction operator.
        /// </summary>
        public static ExpressionOperator Subtraction
        {
            get { return _subtractionOperator; }
            private set { _subtractionOperator = value; }
        }
        
        /// <summary>
        /// Gets the multiplication operator.
        /// </summary>
        public static ExpressionOperator Multiplication
        {
            get { return _multiplicationOperator; }
            private set { _multiplicationOperator = value; }
        }
        
        /// <summary>
        /// Gets the module operator.
        /// </summary>
        public static ExpressionOperator Modulus
        {
            get { return _moduloOperator; }
            private set { _moduloOperator = value; }
        }
        
        /// <summary>
        /// Gets the division operator.
        /// </summary>
        public static ExpressionOperator Division
        {
            get { return _divisionOperator; }
            private set { _divisionOperator = value; }
        }
        
        /// <summary>
        /// Gets the exponential operator.
        /// </summary>
        public static ExpressionOperator Exponential
        {
            get { return _exponentialOperator; }
            private set { _exponentialOperator = value; }
        }
        
        /// <summary>
        /// Gets the increment operator.
        /// </summary>
        public static ExpressionOperator Increment
        {
            get { return _incrementOperator; }
            private set { _incrementOperator = value; }
        }
        
        /// <summary>
        /// Gets the decrement operator.
        /// </summary>
        public static ExpressionOperator Decrement
        {
            get { return _decrementOperator; }
            private set { _decrementOperator = value; }
        }
        
        /// <summary>
        /// Gets the logical not operator.
        /// </summary>
        public static ExpressionOperator LogicalNot
        {
            get { return _logicalNotOperator; }
            private set { _logicalNotOperator = value; }
        }
        
        /// <summary>
        /// Gets the logical and operator.
        /// </summary>
        public static ExpressionOperator LogicalAnd
        {
            get { return _logicalAndOperator; }
            private set { _logicalAndOperator = value; }
        }
        
        /// <summary>
        /// Gets the logical or operator.
        /// </summary>
        public static ExpressionOperator LogicalOr
        {
            get { return _logicalOrOperator; }
            private set { _logicalOrOperator = value; }
        }
        
        /// <summary>
        /// Gets the bitwise and operator.
        /// </summary>
        public static ExpressionOperator BitwiseAnd
        {
            get { return _bitwiseAndOperator; }
            private set { _bitwiseAndOperator = value; }
        }
        
        /// <summary>
        /// Gets the bitwise or operator.
        /// </summary>
        public static ExpressionOperator BitwiseOr
        {
            get { return _bitwiseOrOperator; }
            private set { _bitwiseOrOperator = value; }
        }
        
        /// <summary>
        /// Gets the shift left operator.
        /// </summary>
        public static ExpressionOperator ShiftLeft
        {
            get { return _shiftLeftOperator; }
            private set { _shiftLeftOperator = value; }
        }
        
        /// <summary>
        /// Gets the shift right operator.
        /// </summary>
        public static ExpressionOperator ShiftRight
        {
            get { return _shiftRightOperator; }
            private set { _shiftRightOperator = value; }
        }
        
        /// <summary>
        /// Gets the bitwise complementoperator.
        /// </summary>
        public static ExpressionOperator BitwiseComplement
        {
            get { return _bitwiseComplementOperator; }
            private set { _bitwiseComplementOperator = value; }
        }
        
        /// <summary>
        /// Gets the bitwise exclusive or operator.
        /// </summary>
        public static ExpressionOperator BitwiseExclusiveOr
        {
            get { return _bitwiseExclusiveOrOperator; }
            private set { _bitwiseExclusiveOrOperator = value; }
        }
        
        /// <summary>
        /// Gets the equality operator.
        /// </summary>
        public static ExpressionOperator Equality
        {
            get { return _equalityOperator; }
            private set { _equalityOperator = value; }
        }
        
        /// <summary>
        /// Gets the inequality operator.
        /// </summary>
        public static ExpressionOperator Inequality
        {
            get { return _inequalityOperator; }
            private set { _inequalityOperator = value; }
        }
        
        /// <summary>
        /// Gets the greater than operator.
        /// </summary>
        public static ExpressionOperator GreaterThan
        {
            get { return _greaterThanOperator; }
            private set { _greaterThanOperator = value; }
        }
        
        /// <summary>
        /// Gets the greater than or equal to operator.
        /// </summary>
        public static ExpressionOperator GreaterThanOrEqualTo
        {
            get { return _greaterThanOrEqualToOperator; }
            private set { _greaterThanOrEqualToOperator = value; }
        }
        
        /// <summary>
        /// Gets the less than operator.
        /// </summary>
        public static ExpressionOperator LessThan
        {
            get { return _lessThanOperator; }
            private set { _lessThanOperator = value; }
        }
        
        /// <summary>
        /// Gets the less than or equal to operator.
        /// </summary>
        public static ExpressionOperator LessThanOrEqualTo
        {
            get { return _lessThanOrEqualToOperator; }
            private set { _lessThanOrEqualToOperator = value; }
        }

        /// <summary>
        /// Gets the expression operator symbol.
        /// </summary>
        public string Symbol { get { return _symbol; } private set { _symbol = value; } }

        /// <summary>
        /// Gets the C# method name mapped to this operator.
        /// </summary>
        public string MethodName { get { return _methodName; } private set { _methodName = value; } } 
        
        /// <summary>
        /// Gets the operator's valence.
        /// </summary>
        public ExpressionOperatorValence Valence { get { return _valence; } private set { _valence = value; } }

        /// <summary>
        /// Gets the operator's behavior.
        /// </summary>
        public ExpressionOperatorBehavior Behavior { get { return _behavior; } private set { _behavior = value; } }

        /// <summary>
        /// Gets the operator category.
        /// </summary>
        public ExpressionOperatorCategory Category { get { return _category; } private set { _category = value; } }

        /// <summary>
        /// Gets the constant expression which, when used as the left operand, returns the right operand.
        /// </summary>
        /// <remarks>
        /// As an example, the identity for multiplication is 1. This is represented as a constant expression with a value of <c>1</c> and a type of <c>double</c>.
        /// </remarks>
        public ConstantExpression Identity { get { return _identity; } private set { _identity = value; } }

        /// <summary>
        /// Gets whether or not the operator is commutative.
        /// </summary>
        /// <remarks>
        /// Addition is commutative because 1 + 2 gives the same result as 2 + 1. Subtraction is not commutative because 1 - 2 gives a different result as 2 - 1.
        /// </remarks>
        public bool IsCommutative
        {
            // Both flags are tested by masking, so a behavior value such as
            // IsCommutativeAndAssociative satisfies this check and IsAssociative alike.
            get { return (this.Behavior & ExpressionOperatorBehavior.IsCommutative) == ExpressionOperatorBehavior.IsCommutative; }
        }

        /// <summary>
        /// Gets whether or not the operator is associative.
        /// </summary>
        /// <remarks>
        /// Multiplication is associative because 2 * (3 * 4) gives the same result as (2 * 3) * 4. Division is not associative because 2 / (3 / 4) gives a differen tresult than (2 / 3) / 4.
        /// </remarks>
        public bool IsAssociative
        {
            // An operator reports associative only when every bit of IsAssociative is set in its
            // behavior.
            get { return (this.Behavior & ExpressionOperatorBehavior.IsAssociative) == ExpressionOperatorBehavior.IsAssociative; }
        }

        /// <summary>
        /// Gets the operator's opposite operator, if such an opposite operator exists.
        /// </summary>
        public ExpressionOperator InverseOperator { get { return _inverseOperator; } private set { _inverseOperator = value; } } 

        #endregion
    }
}
