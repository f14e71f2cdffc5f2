using System;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Query
{
    /// <summary>
    /// A second from clause, from rangeVariable in collection, over a collection that depends on
    /// the range variables before it.
    /// </summary>
    internal class SelectManyClause : QueryClause
    {
        public SelectManyClause(QueryClause source, Expression collection, TypedVariable rangeVariable)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (collection == null)
                throw new ArgumentNullException("collection");
            if (rangeVariable == null)
                throw new ArgumentNullException("rangeVariable");

            this.Source = source;
            this.Collection = collection;
            this.RangeVariable = rangeVariable;
        }

        public QueryClause Source { get; private set; }

        public Expression Collection { get; private set; }

        public TypedVariable RangeVariable { get; private set; }
    }
}
