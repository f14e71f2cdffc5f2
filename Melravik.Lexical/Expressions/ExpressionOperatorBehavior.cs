using System;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// The algebraic properties of an operator.
    /// </summary>
    [Flags]
    public enum ExpressionOperatorBehavior
    {
        /// <summary>
        /// No particular property.
        /// </summary>
        None = 0,

        /// <summary>
        /// The operands can be swapped.
        /// </summary>
        IsCommutative = 1,

        /// <summary>
        /// Repeated applications can be regrouped.
        /// </summary>
        IsAssociative = 2,

        /// <summary>
        /// Both commutative and associative.
        /// </summary>
        IsCommutativeAndAssociative = IsCommutative | IsAssociative
    }
}
