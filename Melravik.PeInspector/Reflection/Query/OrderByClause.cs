using System;
using System.ComponentModel;
using Melravik.Lexical.Expressions;

namespace Melravik.PeInspector.Reflection.Query
{
    /// <summary>
    /// orderby key, or orderby key descending.
    /// </summary>
    internal class OrderByClause : QueryClause
    {
        public OrderByClause(QueryClause source, Expression key, ListSortDirection direction)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (key == null)
                throw new ArgumentNullException("key");

            this.Source = source;
            this.Key = key;
            // The direction is stored without a check, so any ListSortDirection value is accepted.
            this.Direction = direction;
        }

        /// <summary>
        /// The previous clause in the chain, which leads back to the from clause.
        /// </summary>
        public QueryClause Source { get; private set; }

        public Expression Key { get; private set; }

        public ListSortDirection Direction { get; private set; }
    }
}
