using System;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Query
{
    /// <summary>
    /// from rangeVariable in source: the start of a query.
    /// </summary>
    internal class FromClause : QueryClause
    {
        public FromClause(Expression source, TypedVariable rangeVariable)
        {
            // Both parts are required, so a from clause is rejected at construction if either is
            // missing.
            if (source == null)
                throw new ArgumentNullException("source");
            if (rangeVariable == null)
                throw new ArgumentNullException("rangeVariable");

            this.Source = source;
            this.RangeVariable = rangeVariable;
        }

        public Expression Source { get; private set; }

        public TypedVariable RangeVariable { get; private set; }
    }
}
