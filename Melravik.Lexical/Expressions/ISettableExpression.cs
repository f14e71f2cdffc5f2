namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Marks the expressions that can be the target of an assignment, such as variable and field
    /// references. Such expressions compare by value, so two references to the same storage are
    /// equal.
    /// </summary>
    public interface ISettableExpression
    {
    }
}
