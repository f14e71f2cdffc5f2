using System;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Query
{
    /// <summary>
    /// A query that selects its range variable (select x), so that a later operator on the same
    /// variable can continue it.
    /// </summary>
    internal class QueryExpression : QueryExpressionBase
    {
        public QueryExpression(QueryClause source, TypedVariable rangeVariable)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (rangeVariable == null)
                throw new ArgumentNullException("rangeVariable");

            this.Source = source;
            this.RangeVariable = rangeVariable;
        }

        public TypedVariable RangeVariable { get; private set; }
    }
}
