/*
 * An expression node whose evaluation always throws NotSupportedException instead of producing a
 * result.
 */
using System;

using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection
{
    class ExceptionExpression : Expression
    {
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            throw new NotSupportedException();
        }
    }
}
