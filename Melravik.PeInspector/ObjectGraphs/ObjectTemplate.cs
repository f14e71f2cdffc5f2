namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// Matches an object of type <typeparamref name="T"/> whose members match all the member
    /// templates (none, when they are null), and captures it.
    /// </summary>
    internal class ObjectTemplate<T> : NodeTemplate<T>
    {
        public ObjectTemplate()
            : this(null)
        {
        }

        public ObjectTemplate(params MemberTemplate[] memberTemplates)
        {
            this.MemberTemplates = memberTemplates ?? new MemberTemplate[0];
        }

        public MemberTemplate[] MemberTemplates { get; private set; }

        /// <summary>
        /// The object of the last match; the default before any.
        /// </summary>
        public T CapturedValue { get; private set; }

        public override bool Inspect(object node)
        {
            if (!(node is T))
                return false;

            foreach (var memberTemplate in this.MemberTemplates)
            {
                if (!memberTemplate.Inspect(node))
                    return false;
            }

            this.CapturedValue = (T)node;
            return true;
        }
    }
}
