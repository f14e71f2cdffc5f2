namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// A pattern for a member of an object: the object matches when the member's value does.
    /// </summary>
    internal abstract class MemberTemplate
    {
        public abstract bool Inspect(object owner);
    }
}
