namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// Matches an array of <typeparamref name="T"/> that has an element matching each element
    /// template at its index and whose members (such as Length) match the member templates.
    /// </summary>
    internal class ArrayTemplate<T> : NodeTemplate<T[]>
    {
        public ArrayTemplate(params ElementTemplate[] elementTemplates)
            : this(elementTemplates, null)
        {
        }

        public ArrayTemplate(ElementTemplate[] elementTemplates, MemberTemplate[] memberTemplates)
        {
            this.Template = new EnumerableTemplate<T>(elementTemplates, memberTemplates);
        }

        public EnumerableTemplate<T> Template { get; private set; }

        public override bool Inspect(object node)
        {
            return node is T[] && this.Template.Inspect(node);
        }
    }
}
