using System;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Query
{
    /// <summary>
    /// where condition.
    /// </summary>
    internal class WhereClause : QueryClause
    {
        public WhereClause(QueryClause source, Expression condition)
        {
            // Both arguments are required, so every where clause has a source and a condition.
            if (source == null)
                throw new ArgumentNullException("source");
            if (condition == null)
                throw new ArgumentNullException("condition");

            this.Source = source;
            this.Condition = condition;
        }

        public QueryClause Source { get; private set; }

        public Expression Condition { get; private set; }
    }
}
