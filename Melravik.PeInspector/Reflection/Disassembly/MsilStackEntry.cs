/*
 * Holds an expression together with a type, both required at construction and read-only
 * afterwards; ToString shows them as the type, a colon and the expression.
 */
using System;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// As a struct, a default instance skips the constructor, so both properties are null there.
    /// </summary>
    struct MsilStackEntry
    {
        public Expression Expression
        {
            get;
            private set;
        }

        public Type ExpressionType
        {
            get;
            private set;
        }

        public MsilStackEntry(Expression expression, Type expressionType) : this()
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            else if (expressionType == null)
            {
                throw new ArgumentNullException("expressionType");
            }

            this.Expression = expression;
            this.ExpressionType = expressionType;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.ExpressionType, this.Expression);
        }
    }
}
