namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A graph of what a member or assembly depends on, or of what depends on it, under a title
    /// (e.g. "Call graph"). Its nodes are computed when they are expanded.
    /// </summary>
    public abstract class DependencyGraph
    {
        protected DependencyGraph(UiString title)
        {
            if (title == null)
                throw new System.ArgumentNullException("title");

            Title = title;
        }

        public UiString Title { get; private set; }

        public abstract DependencyGraphNode RootNode { get; }
    }
}
