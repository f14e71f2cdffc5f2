/*
 * Represents a whole query that ends in a projecting select, pairing the chain of clauses with its
 * selector expression.
 */
using System;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Query
{
    /// <summary>
    /// A query that ends with a projection (select selector).
    /// </summary>
    internal class ProjectedQueryExpression : QueryExpressionBase
    {
        public ProjectedQueryExpression(QueryClause source, Expression selector)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (selector == null)
                throw new ArgumentNullException("selector");

            // Source uses the base class's protected setter; the check above means it is never
            // null here.
            this.Source = source;
            this.Selector = selector;
        }

        public Expression Selector { get; private set; }
    }
}
