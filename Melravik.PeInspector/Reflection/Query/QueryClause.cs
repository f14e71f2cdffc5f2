namespace Melravik.PeInspector.Reflection.Query
{
    /// <summary>
    /// One clause of a query. Each clause but the from clause continues the clause before it,
    /// its source.
    /// </summary>
    internal abstract class QueryClause
    {
    }
}
